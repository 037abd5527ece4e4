namespace MELDADEX.Central.Communication.UI.ViewModels
{
    /// <summary>
    /// The view model of an assistant extension's config view: the extension config dialog calls
    /// SaveConfig when the user saves.
    /// </summary>
    public interface IExtensionConfigViewModel
    {
        void SaveConfig();
    }
}

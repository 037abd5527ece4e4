using MELDADEX.Framework.MVVM;

namespace MELDADEX.Central.Communication.Assistant.ViewModels.Assistants
{
    /// <summary>
    /// The view model of the extension config dialog.
    /// </summary>
    public interface IRMHCAssistantExtensionConfigDialogViewModel : IDialogViewModel
    {
    }
}

using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Central.Communication.Assistant.Views
{
    /// <summary>
    /// The v1 licence view of the assistant.
    /// </summary>
    public interface IRMHCAssistantLicenseView : IView
    {
    }
}

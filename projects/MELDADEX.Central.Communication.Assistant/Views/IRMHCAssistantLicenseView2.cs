using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Central.Communication.Assistant.Views
{
    /// <summary>
    /// The licence view of the assistant.
    /// </summary>
    public interface IRMHCAssistantLicenseView2 : IView
    {
    }
}

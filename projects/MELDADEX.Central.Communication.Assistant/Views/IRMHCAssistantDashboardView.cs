using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Central.Communication.Assistant.Views
{
    /// <summary>
    /// The dashboard view of the assistant.
    /// </summary>
    public interface IRMHCAssistantDashboardView : IView
    {
    }
}

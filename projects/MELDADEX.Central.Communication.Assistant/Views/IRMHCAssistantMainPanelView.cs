using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Central.Communication.Assistant.Views
{
    /// <summary>
    /// The main panel view of the assistant.
    /// </summary>
    public interface IRMHCAssistantMainPanelView : IView
    {
    }
}

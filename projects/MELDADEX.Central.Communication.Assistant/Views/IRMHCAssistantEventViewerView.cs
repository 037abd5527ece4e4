using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Central.Communication.Assistant.Views
{
    /// <summary>
    /// The event viewer view of the assistant.
    /// </summary>
    public interface IRMHCAssistantEventViewerView : IView
    {
    }
}

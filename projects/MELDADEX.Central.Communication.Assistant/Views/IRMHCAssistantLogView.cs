using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Central.Communication.Assistant.Views
{
    /// <summary>
    /// The log view of the assistant.
    /// </summary>
    public interface IRMHCAssistantLogView : IView
    {
    }
}

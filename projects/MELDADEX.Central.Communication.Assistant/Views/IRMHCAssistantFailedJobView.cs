using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Central.Communication.Assistant.Views
{
    /// <summary>
    /// The failed jobs view of the assistant.
    /// </summary>
    public interface IRMHCAssistantFailedJobView : IView
    {
    }
}

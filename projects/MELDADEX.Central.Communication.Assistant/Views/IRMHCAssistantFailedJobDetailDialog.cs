using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Central.Communication.Assistant.Views
{
    /// <summary>
    /// The dialog that shows the details of a failed job.
    /// </summary>
    public interface IRMHCAssistantFailedJobDetailDialog : IDialogView
    {
    }
}

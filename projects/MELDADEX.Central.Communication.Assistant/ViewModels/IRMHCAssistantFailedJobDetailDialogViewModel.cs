using MELDADEX.Framework.MVVM;

namespace MELDADEX.Central.Communication.Assistant.ViewModels
{
    /// <summary>
    /// The view model of the failed job details dialog.
    /// </summary>
    public interface IRMHCAssistantFailedJobDetailDialogViewModel : IDialogViewModel
    {
    }
}

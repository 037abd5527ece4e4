/*
 * Shows one failed job, handed over as the first dialog parameter: its package name, its exception
 * and the job data decompressed from the stored package (or a notice when the package cannot be
 * decompressed). Copy puts all of it on the clipboard; a dialog opened without a job closes at
 * once.
 */
using System;
using System.Text;
using System.Windows;
using MELDADEX.Central.Communication.Resources;
using MELDADEX.Communication.Core.Helpers;
using MELDADEX.Communication.Flash.Models.VaultEntries;
using MELDADEX.Framework.UI;
using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Central.Communication.Assistant.ViewModels
{
    public class MELDEZOAssistantFailedJobDetailDialogViewModel : DialogViewModelBase, IRMHCAssistantFailedJobDetailDialogViewModel
    {
        private BusinessObjectFailedHolder failedJob;
        private string jobData;
        private UICommand copyCommand;

        public BusinessObjectFailedHolder FailedJob
        {
            get => failedJob;
            set => SetProperty(ref failedJob, value);
        }

        /// <summary>
        /// Built on each read from the failed job, so it shows one line for the outer exception and
        /// adds a second line only when an inner exception message is present.
        /// </summary>
        public string ExceptionText
        {
            get
            {
                if (FailedJob == null) return string.Empty;
                var text = $"{FailedJob.ExceptionType}: {FailedJob.Exception}";
                if (!string.IsNullOrEmpty(FailedJob.InnerException))
                {
                    text += $"{Environment.NewLine}{FailedJob.InnerExceptionType}: {FailedJob.InnerException}";
                }

                return text;
            }
        }

        public string JobData
        {
            get => jobData;
            set => SetProperty(ref jobData, value);
        }

        public UICommand CopyCommand => copyCommand ??= new UICommand(ExecuteCopyCommand);

        protected override void OnAssignDialogParameters(params object[] parameters)
        {
            base.OnAssignDialogParameters(parameters);
            // Only the first dialog parameter is read, and anything that is not a failed holder
            // counts as no job.
            FailedJob = parameters.Length > 0 ? parameters[0] as BusinessObjectFailedHolder : null;
            if (FailedJob == null)
            {
                // Without a job there is nothing to show, so the dialog closes before any
                // decompressing is tried.
                Deactive();
                return;
            }

            try
            {
                // The package is stored compressed, so it is decompressed once here when the
                // dialog opens rather than on each read.
                JobData = DataStringHelper.Decompress(FailedJob.Package);
            }
            catch (Exception)
            {
                // A package that cannot be decompressed still lets the dialog open, and the dialog
                // shows a notice in place of the data.
                JobData = Strings.FailedJobs_DetailsDialog_JobDataCorrupt;
            }

            // ExceptionText has no backing field or setter, so the view is told here that it
            // changed with the new job.
            OnPropertyChanged(nameof(ExceptionText));
        }

        private void ExecuteCopyCommand(object obj)
        {
            // FailedJob may be null here, and the package line is then left blank rather than
            // throwing.
            var text = new StringBuilder()
                .AppendLine($"{Strings.FailedJobs_DetailsDialog_Package}: {FailedJob?.PackageName}")
                .AppendLine($"{Strings.FailedJobs_DetailsDialog_Exception}: {ExceptionText}")
                .AppendLine($"{Strings.FailedJobs_DetailsDialog_JobData}: {JobData}")
                .ToString();
            try
            {
                Clipboard.SetText(text);
                MessageBox.Show(Strings.FailedJobs_DetailsDialog_CopiedMessage, Strings.FailedJobs_DetailsDialog_Title);
            }
            catch (Exception)
            {
                // Setting the clipboard can throw, for example while another program holds it
                // open, and the user is then told that the copy failed.
                MessageBox.Show(Strings.FailedJobs_DetailsDialog_CopiedMessageFail, Strings.FailedJobs_DetailsDialog_Title);
            }
        }
    }
}

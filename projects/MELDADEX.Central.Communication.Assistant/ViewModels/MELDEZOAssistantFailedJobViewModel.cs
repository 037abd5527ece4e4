/*
 * Lists the failed jobs held in the failed vaults of the hub's vaults, newest first, and narrows
 * the list to one day when a filter date is set. Each row offers Details, which opens the details
 * dialog for the job, and Delete, which removes the job from the vault that holds it. The list is
 * read again when the view loads and on Refresh.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using MELDADEX.Central.Communication.Assistant.Base;
using MELDADEX.Central.Communication.Assistant.Views;
using MELDADEX.Communication.Flash.Models.VaultEntries;
using MELDADEX.Framework.MVVM.Managers;
using MELDADEX.Framework.UI;

namespace MELDADEX.Central.Communication.Assistant.ViewModels
{
    public class MELDEZOAssistantFailedJobViewModel : MELDEZOAssistantViewModelBase, IRMHCAssistantFailedJobViewModel
    {
        private readonly ObservableRangeCollection<BusinessObjectFailedHolder> failedJobs;
        private DateTime? filterDate;
        private UICommand refreshCommand;
        private UICommand deleteCommand;
        private UICommand detailsCommand;

        public MELDEZOAssistantFailedJobViewModel()
        {
            failedJobs = new ObservableRangeCollection<BusinessObjectFailedHolder>();
            FailedJobs = CollectionViewSource.GetDefaultView(failedJobs);
            FailedJobs.Filter = FailedJobsFilter;
            FailedJobs.SortDescriptions.Add(new SortDescription(nameof(BusinessObjectFailedHolder.FailedDate), ListSortDirection.Descending));
        }

        public ICollectionView FailedJobs { get; }

        /// <summary>
        /// With a date, only the jobs that failed on that day are shown; null shows all.
        /// </summary>
        public DateTime? FilterDate
        {
            get => filterDate;
            set
            {
                if (SetProperty(ref filterDate, value))
                {
                    FailedJobs.Refresh();
                }
            }
        }

        public UICommand RefreshCommand => refreshCommand ??= new UICommand(ExecuteRefreshCommand);

        public UICommand DeleteCommand => deleteCommand ??= new UICommand(ExecuteDeleteCommand);

        public UICommand DetailsCommand => detailsCommand ??= new UICommand(ExecuteDetailsCommand);

        protected override void OnViewLoaded()
        {
            base.OnViewLoaded();
            LoadFailedJobs();
        }

        private void LoadFailedJobs()
        {
            failedJobs.Clear();
            if (AssistantContext?.Vaults == null)
            {
                return;
            }

            try
            {
                foreach (var vault in AssistantContext.Vaults.Values.Where(o => o != null))
                {
                    failedJobs.AddRange(vault.GetAll<BusinessObjectFailedHolder>());
                }
            }
            catch (Exception ex)
            {
                AssistantContext.Logger?.Error(ex);
            }
        }

        private bool FailedJobsFilter(object obj)
        {
            if (FilterDate == null) return true;
            return obj is BusinessObjectFailedHolder job && job.FailedDate?.Date == FilterDate.Value.Date;
        }

        private void ExecuteRefreshCommand(object obj)
        {
            LoadFailedJobs();
        }

        /// <summary>
        /// The job is deleted from the first vault that holds it.
        /// </summary>
        private void ExecuteDeleteCommand(object obj)
        {
            if (!(obj is BusinessObjectFailedHolder job)) return;
            try
            {
                foreach (var vault in AssistantContext.Vaults.Values.Where(o => o != null))
                {
                    if (vault.Delete<BusinessObjectFailedHolder>(job.SyncGuid))
                    {
                        break;
                    }
                }

                failedJobs.Remove(job);
            }
            catch (Exception ex)
            {
                AssistantContext.Logger?.Error(ex);
            }
        }

        private void ExecuteDetailsCommand(object obj)
        {
            if (!(obj is BusinessObjectFailedHolder job)) return;
            var dialog = ServiceProvider.GetService<IRMHCAssistantFailedJobDetailDialog>();
            if (dialog == null) return;
            _ = ViewManager.ActiveView(dialog, job);
        }
    }
}

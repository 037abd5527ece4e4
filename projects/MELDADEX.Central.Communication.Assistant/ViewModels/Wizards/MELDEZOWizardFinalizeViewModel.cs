/*
 * Final wizard step: its install command validates, runs the controller's FinalizeWizard on the
 * wizard context synchronously, and treats an empty result as success. On success it shows a
 * finish message and shuts the application down. Otherwise it shows the error text, either
 * returned or taken from a thrown exception, in a message box and also adds it as a validation
 * error.
 */
using System;
using System.Threading.Tasks;

using MELDADEX.Central.Communication.Assistant.Base;
using MELDADEX.Central.Communication.Assistant.Controllers;
using MELDADEX.Framework.UI;
using System.Windows;

namespace MELDADEX.Central.Communication.Assistant.ViewModels.Wizards
{
    public class MELDEZOWizardFinalizeViewModel : MELDEZOWizardViewModelBase, IRMHCWizardFinalizeViewModel
    {
        #region Fields

        private UICommand installServiceCommand;

        #endregion

        #region Constructors
        public MELDEZOWizardFinalizeViewModel(IRMHCWizardController controller)
        {
            Title = MELDADEX.Central.Communication.Resources.Strings.Wizard_Title_Finalize;
            Description = MELDADEX.Central.Communication.Resources.Strings.Wizard_Description_Finalize;
            this.Controller = controller;
        }

        #endregion

        #region Methods

        #region Commands

        public UICommand InstallServiceCommand
        {
            get
            {
                if (this.installServiceCommand == null)
                {
                    this.installServiceCommand = new UICommand(ExecuteInstallServiceCommand);
                }
                return this.installServiceCommand;
            }
        }

        #endregion

        #region Properties
        protected IRMHCWizardController Controller { get; }
        #endregion

        protected override void OnViewLoaded()
        {
            base.OnViewLoaded();
        }

        private void ExecuteInstallServiceCommand(object obj)
        {
            if (!this.Validate())
                return;

            // Starts empty, so success means FinalizeWizard returned null or an empty string and
            // nothing was thrown.
            string error = string.Empty;
            try
            {
                // The lambda assigns the returned string to error, and the discarded GetResult
                // only waits. Running on the thread pool means the awaited continuation does not
                // need the UI thread that is blocked here.
                _ = Task.Run(async () => error = await this.Controller.FinalizeWizard(WizardContext, false)).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            if (string.IsNullOrEmpty(error))
            {
                MessageBox.Show(MELDADEX.Central.Communication.Resources.Strings.Wizard_Finish_Message, MELDADEX.Central.Communication.Resources.Strings.Wizard_Title_Finalize, MessageBoxButton.OK);
                // Ends the application once the finish message is dismissed.
                Application.Current.Shutdown();
            }
            else
            {
                // The same text is shown in a box and kept as an error under the install label.
                MessageBox.Show(error);
                AddError(MELDADEX.Central.Communication.Resources.Strings.Wizard_Description_Install, error);
            }
        }

        #endregion

    }
}

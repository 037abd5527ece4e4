/*
 * Wizard step for the main database connection string. The test command validates the string and
 * records a success message when no errors exist. Moving to the next step initializes the injected
 * data manager with that string before the base class continues. The title comes from an
 * application resource looked up by key.
 */
using MELDADEX.Central.Communication.Assistant.Base;
using MELDADEX.Central.Communication.Assistant.Validation;
using MELDADEX.Central.Communication.Resources;

using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Logger;
using MELDADEX.Framework.Structural.Data;
using MELDADEX.Framework.UI;

namespace MELDADEX.Central.Communication.Assistant.ViewModels.Wizards
{
    public class MELDEZOWizardConnectionStringViewModel : MELDEZOWizardViewModelBase, IRMHCWizardConnectionStringViewModel
    {
        #region Fields

        private UICommand testConnectionCommand;
        #endregion

        #region Constructors

        public MELDEZOWizardConnectionStringViewModel(IRMHDataManager dataManager, IRMHLogger logger)
        {
            // TryFindResource returns null when the key is missing, so the title is then null
            // instead of an exception being thrown.
            this.Title = (string)System.Windows.Application.Current.TryFindResource("Wizard_Title_ConfigDatabase");
            DataManager = dataManager;
            Logger = logger;
        }

        #endregion

        #region Methods

        #region Commands

        public UICommand TestConnectionCommand
        {
            get
            {
                if (this.testConnectionCommand == null)
                {
                    this.testConnectionCommand = new UICommand(ExecuteTestConnectionCommand);
                }
                return this.testConnectionCommand;
            }
        }

        #endregion

        #region Properties
        protected IRMHDataManager DataManager { get; }
        protected IRMHLogger Logger { get; }
        #endregion

        #region Methods

        protected override bool OnValidate()
        {
            ValidateProperty<ConnectionStringValidationRule>(Strings.DatabaseConnection, FlashHubConfig.MainDatabaseConnectionString);

            return !HasErrors;
        }

        /// <summary>
        /// Unlike the settings view model, there is no test-only flag: a success is added on the
        /// calling thread whenever Errors is empty after the rule runs.
        /// </summary>
        protected override void ValidateProperty<TRule>(string name, object value)
        {
            base.ValidateProperty<TRule>(name, value);

            if (this.Errors.Count == 0)
            {
                this.Successes.Add(name, Central.Communication.Resources.Strings.Message_TestConnectionSuccess);
            }
        }

        protected override bool OnMoveNext()
        {
            // The data manager is initialized before base.OnMoveNext decides whether to move, so
            // it happens even if the move is then refused.
            this.DataManager.Initialize(new MELDADEXSqlDataManagerInitArgument
            {
                ConnectionString = FlashHubConfig.MainDatabaseConnectionString,
                Logger = this.Logger,
            });
            return base.OnMoveNext();
        }
        #endregion

        private void ExecuteTestConnectionCommand(object obj)
        {
            Validate();
        }

        #endregion

    }
}

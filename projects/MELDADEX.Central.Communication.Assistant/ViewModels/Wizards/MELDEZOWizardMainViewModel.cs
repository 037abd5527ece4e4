using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using MELDADEX.Central.Communication.Assistant.Base;
using MELDADEX.Central.Communication.Assistant.Controllers;
using MELDADEX.Central.Communication.Assistant.Models;
using MELDADEX.Central.Communication.Resources;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Communication.Flash.Managers;
using MELDADEX.Framework.MVVM;
using MELDADEX.Framework.MVVM.Managers;
using MELDADEX.Framework.UI;
using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Central.Communication.Assistant.ViewModels.Wizards;

/// <summary>
/// Represents the main view model for the configuration wizard.
/// </summary>
public abstract class MELDEZOWizardMainViewModel : MELDEZOWizardViewModelBase, IRMHCWizardMainViewModel
{
    #region Private Fields

    private MELDEZOWizardContext wizardContext;
    private UICommand nextCommand;
    private UICommand backCommand;
    private UICommand installServiceCommand;
    private UICommand cancelCommand;

    // flags
    bool isFirstStep = true;

    private int currentStep;
    private int totalSteps;
    private bool isLastStep;
    private IRMHCWizardContentViewModel currentContent;

    private readonly List<Type> contentViewTypes;
    #endregion

    #region Construction and Destruction

    /// <summary>
    /// Initializes a new instance of the <see cref="MELDEZOWizardMainViewModel"/> class.
    /// </summary>
    public MELDEZOWizardMainViewModel(IRMHFlashConfigManager configManger, IRMHCWizardController controller)
    {
        this.contentViewTypes = new List<Type>();
        this.RegisterContents();

        this.TotalSteps = this.ContentViewTypes.Count;
        this.CurrentStep = 1;

        this.ConfigManager = configManger;
        this.Controller = controller;
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Gets the instance of <see cref="UICommand" /> that next the page.
    /// </summary>
    /// <value>
    /// The instance of <see cref="UICommand" /> that next the page.
    /// </value>
    public UICommand NextCommand
    {
        get
        {
            // Already initialized.
            if (this.nextCommand is not null)
            {
                return this.nextCommand;
            }

            this.nextCommand = new UICommand(this.ExecuteNextCommand, this.CanExecuteNextCommand);
            return this.nextCommand;
        }
    }

    /// <summary>
    /// Gets the instance of <see cref="UICommand" /> that back the page.
    /// </summary>
    /// <value>
    /// The instance of <see cref="UICommand" /> that back the page.
    /// </value>
    public UICommand BackCommand
    {
        get
        {
            // Already initialized.
            if (this.backCommand is not null)
            {
                return this.backCommand;
            }

            this.backCommand = new UICommand(this.ExecuteBackCommand, this.CanExecuteBackCommand);
            return this.backCommand;
        }
    }

    /// <summary>
    /// Gets the instance of <see cref="UICommand" /> that launch the installer.
    /// </summary>
    /// <value>
    /// The instance of <see cref="UICommand" /> that launch the installer.
    /// </value>
    public UICommand InstallServiceCommand
    {
        get
        {
            // Already initialized.
            if (this.installServiceCommand is not null)
            {
                return this.installServiceCommand;
            }

            this.installServiceCommand = new UICommand(this.ExecuteInstallServiceCommand);
            return this.installServiceCommand;
        }
    }

    /// <summary>
    /// Gets the instance of <see cref="UICommand" /> that cancel the page.
    /// </summary>
    /// <value>
    /// The instance of <see cref="UICommand" /> that cancel the page.
    /// </value>
    public UICommand CancelCommand
    {
        get
        {
            // Already initialized.
            if (this.cancelCommand is not null)
            {
                return this.cancelCommand;
            }

            this.cancelCommand = new UICommand(this.ExecuteCancelCommand);
            return this.cancelCommand;
        }
    }

    /// <summary>
    /// Gets or sets the number that record the current step of this wizard.
    /// </summary>
    public int CurrentStep { get => this.currentStep; set => this.SetProperty(ref this.currentStep, value); }

    /// <summary>
    /// Gets or sets the total count of steps of this wizard.
    /// </summary>
    public int TotalSteps { get => this.totalSteps; set => this.SetProperty(ref this.totalSteps, value); }

    /// <summary>
    /// Gets or sets a value that indicates whether the current step is the first one.
    /// </summary>
    public bool IsFirstStep { get => this.isFirstStep; set => this.SetProperty(ref this.isFirstStep, value); }

    /// <summary>
    /// Gets or sets a value that indicates whether the current step is the last one.
    /// </summary>
    public bool IsLastStep { get => this.isLastStep; set => this.SetProperty(ref this.isLastStep, value); }

    /// <summary>
    /// Gets or sets the instance of the view model of current content.
    /// </summary>
    public IRMHCWizardContentViewModel CurrentContent
    {
        get => this.currentContent;
        set => this.SetProperty(ref this.currentContent, value);
    }

    /// <inheritdoc/>
    public override MELDEZOWizardContext WizardContext
    {
        get
        {
            if (this.wizardContext is null)
            {
                this.wizardContext = new MELDEZOWizardContext
                {
                    ConfigPath = this.Controller.MainConfigFile,
                    FlashHubConfig = this.GetFlashHubConfig()
                };
                this.OnPropertyChanged(nameof(this.WizardContext));
            }

            return this.wizardContext;
        }
    }
    #endregion

    #region Properties

    /// <summary>
    /// Gets the instance of the list that record the types of the content.
    /// </summary>
    protected IReadOnlyList<Type> ContentViewTypes => this.contentViewTypes;
    protected IRMHFlashConfigManager ConfigManager { get; }
    protected IRMHCWizardController Controller { get; }

    #endregion

    #region Methods

    /// <summary>
    /// Registers the content of the wizard.
    /// </summary>
    protected abstract void RegisterContents();

    /// <summary>
    /// Registers the specific type of the content of this wizard.
    /// </summary>
    /// <typeparam name="T">The view of the content.</typeparam>
    protected virtual void RegisterContent<T>()
        where T : IView
    {
        this.contentViewTypes.Add(typeof(T));
    }

    /// <inheritdoc/>
    protected override void OnPropertyChanged(string propertyName)
    {
        base.OnPropertyChanged(propertyName);

        if (propertyName == nameof(CurrentStep))
        {
            this.OnCurrentStepChanged();
        }
    }

    /// <summary>
    /// Invokes when the value of <see cref="CurrentStep" /> changed.
    /// </summary>
    protected virtual void OnCurrentStepChanged()
    {
        Type type = this.contentViewTypes[this.CurrentStep - 1];
        IView view = ServiceProvider.Instance.GetService(type) as IView;
        ViewManager.ActiveView(view);

        this.CurrentContent = view.DataContext as IRMHCWizardContentViewModel;
        this.NextCommand.NotifyCanExecuteChanged();
        this.BackCommand.NotifyCanExecuteChanged();
        this.InstallServiceCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Invokes when <see cref="NextCommand" /> execute.
    /// </summary>
    protected virtual void OnExecuteNextCommand()
    {
        // Determine whether user can transition to next step.
        if (!this.CurrentContent.Validate())
        {
            return;
        }

        this.CurrentStep++;
    }

    /// <summary>
    /// Invokes when <see cref="BackCommand" /> execute.
    /// </summary>
    protected virtual void OnExecuteBackCommand()
    {
        this.CurrentStep--;
    }

    protected virtual MELDADEXFlashHubConfig GetFlashHubConfig()
    {
        return !this.ConfigManager.IsInitialized ? this.ConfigManager.CreateHubConfig() : this.ConfigManager.HubConfig;
    }

    protected override void OnViewLoaded()
    {
        base.OnViewLoaded();

        if (this.wizardContext is null)
        {
            this.wizardContext = new MELDEZOWizardContext
            {
                ConfigPath = this.Controller.MainConfigFile,
                FlashHubConfig = this.GetFlashHubConfig()
            };
            this.OnPropertyChanged(nameof(this.WizardContext));
        }
    }

    private void ExecuteNextCommand(object obj)
    {
        // Allow the content to determine whether to block the execution.
        if (this.CurrentContent?.MoveNext() == false)
        {
            return;
        }

        this.OnExecuteNextCommand();
    }

    private bool CanExecuteNextCommand(object arg)
    {
        this.IsLastStep = (this.CurrentStep >= this.TotalSteps) || (this.CurrentContent is not null && !this.CurrentContent.CanMoveNext());
        return (this.CurrentStep < this.TotalSteps) && (this.CurrentContent is null || this.CurrentContent.CanMoveNext());
    }

    private void ExecuteBackCommand(object obj)
    {
        // Allow the content to determine whether to block the execution.
        if (this.CurrentContent?.MoveBack() == false)
        {
            return;
        }

        this.OnExecuteBackCommand();
    }

    private bool CanExecuteBackCommand(object arg)
    {
        this.IsFirstStep = (this.CurrentStep <= 1) || (this.CurrentContent is not null && !this.CurrentContent.CanMoveBack());
        return (this.CurrentStep > 1) && (this.CurrentContent is null || this.CurrentContent.CanMoveBack());
    }

    private void ExecuteInstallServiceCommand(object obj)
    {
        if (!this.CurrentContent.Validate())
        {
            return;
        }

        string error = string.Empty;
        try
        {
            Task.Run(async () => error = await this.Controller.FinalizeWizard(this.WizardContext, false)).GetAwaiter().GetResult();
        }
        catch (Exception ex)
        {
            error = ex.Message;
        }

        if (string.IsNullOrEmpty(error))
        {
            _ = MessageBox.Show(Strings.Wizard_Finish_Message, Strings.Wizard_Title_Finalize);
            Application.Current.Shutdown();
            return;
        }

        _ = MessageBox.Show(error);
        this.AddError(Strings.Wizard_Description_Install, error);
    }

    private void ExecuteCancelCommand(object obj) => Application.Current.MainWindow.Close();
    #endregion
}

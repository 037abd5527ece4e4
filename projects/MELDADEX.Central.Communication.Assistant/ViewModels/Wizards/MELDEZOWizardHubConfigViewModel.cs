/*
 * Drives the wizard step that sets up the hub service and its security. The constructor takes
 * titles from application resources, keeps the injected config manager and has it rename the hub
 * after the current store ID. Validation checks the shared FlashHubConfig with a service rule and
 * a certificate rule. Moving on asks the manager to build extra service configs for the stores in
 * StoreCollection.
 */
using System.Linq;
using System.Threading;
using System.Windows;
using MELDADEX.Central.Communication.Assistant.Base;
using MELDADEX.Central.Communication.Assistant.Validation;
using MELDADEX.Central.Communication.Resources;
using MELDADEX.Central.Data.Models;
using MELDADEX.Communication.Flash.Managers;
using MELDADEX.Framework.UI;

namespace MELDADEX.Central.Communication.Assistant.ViewModels.Wizards;

/// <summary>
/// Represents the view model for the host configuration wizard.
/// </summary>
public class MELDEZOWizardHubConfigViewModel : MELDEZOWizardViewModelBase, IRMHCWizardHubConfigViewModel
{
    #region Private Fields

    private string fullUrl;

    #endregion

    #region Construction and Destruction

    /// <summary>
    /// Initializes a new instance of the <see cref="MELDEZOWizardHubConfigViewModel"/> class.
    /// </summary>
    public MELDEZOWizardHubConfigViewModel(IRMHFlashConfigManager configManager)
    {
        // TryFindResource gives null for a missing key, which the cast accepts, but a resource of
        // another type makes the cast throw.
        this.Title = (string)Application.Current.TryFindResource("Wizard_Title_ConfigHubServiceAndSecurity");
        this.Description = (string)Application.Current.TryFindResource("Wizard_Description_ConfigServices");
        this.ConfigManager = configManager;
        this.ConfigManager.UpdateHubName(this.CurrentStoreID);
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the full url.
    /// </summary>
    public string FullUrl
    {
        get => this.fullUrl;
        set => this.SetProperty(ref this.fullUrl, value);
    }

    /// <summary>
    /// Gets the instance of the config manager.
    /// </summary>
    protected IRMHFlashConfigManager ConfigManager { get; }

    #endregion

    #region Methods

    /// <inheritdoc/>
    protected override bool OnValidate()
    {
        // Both rules always run, and the result is read from HasErrors only after each has had its
        // chance to record an error.
        this.ValidateProperty<ServiceConfigValidationRule>(Strings.HubInformation, this.FlashHubConfig);
        this.ValidateProperty<SslCertificateValidationRule>(Strings.Sercurity, this.FlashHubConfig);
        return !this.HasErrors;
    }

    /// <inheritdoc/>
    protected override bool OnMoveNext()
    {
        ObservableRangeCollection<StoreModel> copmareCollection = this.StoreCollection;
        Thread.Sleep(200);
        _ = copmareCollection.Select(o => o.ID).ToList();
        // Returns true once the build call returns, so this step never blocks the move itself. The
        // store IDs are passed as a lazy query.
        this.ConfigManager.BuildAdditionalServiceConfig(this.FlashHubConfig, this.CurrentStoreID, this.StoreCollection.Select(o => o.ID));
        return true;
    }
    #endregion
}

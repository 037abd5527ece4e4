/*
 * Drives the wizard step that configures the hub's gateway and processor services. When its view
 * loads, it fetches the central data model and keeps the host part of the hub URL as the server
 * IP. Validation walks each input gateway, BO processor and output gateway in FlashHubConfig, then
 * the custom service and the server host name. The step passes only if none of them recorded an
 * error.
 */
using System;
using System.Windows;
using MELDADEX.Central.Communication.Assistant.Base;
using MELDADEX.Central.Communication.Assistant.Validation;
using MELDADEX.Central.Communication.Resources;
using MELDADEX.Central.Data.Managers;
using MELDADEX.Central.Data.Models;
using MELDADEX.Framework.Helpers;

namespace MELDADEX.Central.Communication.Assistant.ViewModels.Wizards;

/// <summary>
/// Represents the view model for the services wizard.
/// </summary>
public class MELDEZOWizardServicesConfigViewModel : MELDEZOWizardViewModelBase, IRMHCWizardServicesConfigViewModel
{
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="MELDEZOWizardServicesConfigViewModel"/> class.
    /// </summary>
    public MELDEZOWizardServicesConfigViewModel()
    {
        this.Title = (string)Application.Current.TryFindResource("Wizard_Title_ConfigServices");
        this.Description = (string)Application.Current.TryFindResource("Wizard_Description_ConfigServices");
    }

    /// <inheritdoc/>
    protected override void OnViewLoaded()
    {
        base.OnViewLoaded();

        // RunSync blocks the calling thread until the model arrives. With no model, the server IP
        // keeps its previous value.
        MELDADEXCentralModel model = AsyncHelper.RunSync(async () => await MELDEZODataManager.Instance.GetMELDADEXCentralModel(false));
        if (model is null)
        {
            return;
        }

        string hubUrl = model.HubURL;
        // Only an absolute URL yields a host, with the scheme, port and path dropped. A relative
        // or malformed value clears the IP to an empty string.
        if (Uri.TryCreate(hubUrl, UriKind.Absolute, out Uri hubUri))
        {
            this.ServerIp = hubUri.Host;
        }
        else
        {
            this.ServerIp = string.Empty;
        }
    }

    #endregion

    #region Metheds

    /// <inheritdoc/>
    protected override bool OnValidate()
    {
        foreach (var s in this.FlashHubConfig.InputGateways)
        {
            this.ValidateProperty<ServiceConfigValidationRule>(Strings.InputGateway, s);
        }

        foreach (var s in this.FlashHubConfig.BoProcessors)
        {
            this.ValidateProperty<ServiceConfigValidationRule>(Strings.BoProsessor, s);
        }

        foreach (var s in this.FlashHubConfig.OutputGateways)
        {
            this.ValidateProperty<ServiceConfigValidationRule>(Strings.OutputGateway, s);
            if (this.IsClientApp)
            {
                // Client apps also require each output gateway's first destination URL to be
                // valid. A gateway with no destinations makes this index throw.
                this.ValidateProperty<UrlValidationRule>(Strings.Central_App_Label_InputGateway, s.Destinations[0].DestinationUrl);
            }
        }

        this.ValidateProperty<ServiceConfigValidationRule>(Strings.BoProsessor, this.FlashHubConfig.CustomService);

        // Validate Host Name
        string serverIp = Application.Current.MainWindow.FindResource("Wizard_ServerIP")?.ToString();
        // The label comes from a main-window resource, and FindResource throws if that key is
        // missing.
        this.ValidateProperty<HostNameValidationRule>(serverIp, this.WizardContext.ServerIp);

        return !this.HasErrors;
    }
    #endregion
}

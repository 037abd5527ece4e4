using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using MELDADEX.Central.Communication.Assistant.Base;
using MELDADEX.Central.Communication.Resources;

namespace MELDADEX.Central.Communication.Assistant.ViewModels.Wizards;

/// <summary>
/// Represents the view model for the store wizard.
/// </summary>
public class MELDEZOWizardStoresViewModel : MELDEZOWizardViewModelBase, IRMHCWizardStoresViewModel
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="MELDEZOWizardStoresViewModel"/> class.
    /// </summary>
    public MELDEZOWizardStoresViewModel()
    {
        this.Title = Strings.Wizard_Title_StoreConfig;
        this.Description = Strings.Wizard_Description_StoreConfig;
        this.StoreCollectionView = CollectionViewSource.GetDefaultView(this.StoreCollection);
    }

    #endregion

    #region Propeties

    /// <summary>
    /// Gets the default view associates to the store collection.
    /// </summary>
    public ICollectionView StoreCollectionView { get; }

    #endregion


    #region Methods

    /// <inheritdoc/>
    protected override bool OnValidate() => MessageBox.Show(Application.Current.MainWindow, Strings.Wizard_Message_StoreConfirm, Strings.Wizard_Title_StoreConfig, MessageBoxButton.OKCancel) == MessageBoxResult.OK;
    #endregion
}

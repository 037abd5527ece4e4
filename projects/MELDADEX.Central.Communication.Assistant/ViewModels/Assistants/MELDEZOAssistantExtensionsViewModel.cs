using System.Collections.ObjectModel;
using MELDADEX.Central.Communication.Assistant.Base;
using MELDADEX.Central.Communication.Assistant.Models;
using MELDADEX.Central.Communication.Assistant.Views.Assistants;
using MELDADEX.Framework.MVVM;
using MELDADEX.Framework.MVVM.Managers;
using MELDADEX.Framework.UI;
using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Central.Communication.Assistant.ViewModels.Assistants;

/// <summary>
/// Represents the view model of the extensions of the assistant.
/// </summary>
public class MELDEZOAssistantExtensionsViewModel : MELDEZOAssistantViewModelBase, IRMHCAssistantExtensionsViewModel
{
    #region Private Fields

    private readonly ObservableRangeCollection<ExtensionModel> extensions;
    private readonly ReadOnlyObservableCollection<ExtensionModel> readonlyExtensions;
    private IView selectedView;
    private UICommand openConfigCommand;

    #endregion

    #region Construction and Destruction

    /// <summary>
    /// Initializes a new instance of the <see cref="MELDEZOAssistantExtensionsViewModel"/> class.
    /// </summary>
    public MELDEZOAssistantExtensionsViewModel()
    {
        this.extensions = new ObservableRangeCollection<ExtensionModel>();
        this.readonlyExtensions = new ReadOnlyObservableCollection<ExtensionModel>(this.extensions);
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the target extensions to show.
    /// </summary>
    public ReadOnlyObservableCollection<ExtensionModel> Extensions => this.readonlyExtensions;

    /// <summary>
    /// Gets or sets the target extension views to show.
    /// </summary>
    public IView SelectedView { get => this.selectedView; set => this.SetProperty(ref this.selectedView, value); }

    /// <summary>
    /// Gets the instance of UI command that determine the behavior of the config button on each extension.
    /// </summary>
    public UICommand OpenConfigCommand
    {
        get
        {
            if (this.openConfigCommand is not null)
            {
                return this.openConfigCommand;
            }

            this.openConfigCommand = new UICommand(this.ExecuteOpenConfigCommand);
            return this.openConfigCommand;
        }
    }

    #endregion

    #region Methods

    /// <inheritdoc/>
    protected override void OnViewLoaded()
    {
        base.OnViewLoaded();
        this.extensions.Clear();
        this.extensions.AddRange(this.AssistantContext.Extensions);
    }

    private void ExecuteOpenConfigCommand(object arg)
    {
        this.OpenConfigDialog(arg);
    }

    private void OpenConfigDialog(object arg)
    {
        IRMHCAssistantExtensionConfigDialog dialog = ServiceProvider.Instance.GetService<IRMHCAssistantExtensionConfigDialog>();
        if (dialog is null)
        {
            return;
        }

        _ = ViewManager.ActiveView(dialog, arg);
    }

    #endregion
}

using MELDADEX.Central.Communication.Assistant.Components;
using MELDADEX.Central.Communication.Assistant.Models;
using MELDADEX.Central.Communication.UI.ViewModels;
using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Central.Communication.Assistant.ViewModels.Assistants;

/// <summary>
/// Represents the view model of the extension config dialog.
/// </summary>
public class MELDEZOAssistantExtensionConfigDialogViewModel : DialogViewModelBase, IRMHCAssistantExtensionConfigDialogViewModel
{
    #region Private Fields

    private ExtensionModel extensionModel;
    private IView extensionConfigView;
    private IExtensionConfigViewModel extensionConfigViewModel;
    private MELDEZOAssistantContext assistantContext;
    private bool enableEdit = true;
    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the target extension model.
    /// </summary>
    public ExtensionModel ExtensionModel
    {
        get => this.extensionModel;
        set => this.SetProperty(ref this.extensionModel, value);
    }

    /// <summary>
    /// Gets or sets the target extension config view.
    /// </summary>
    public IView ExtensionConfigView
    {
        get => this.extensionConfigView;
        set => this.SetProperty(ref this.extensionConfigView, value);
    }

    /// <summary>
    /// Gets or sets the target extension config view model.
    /// </summary>
    public IExtensionConfigViewModel ExtensionConfigViewModel
    {
        get => this.extensionConfigViewModel;
        set => this.SetProperty(ref this.extensionConfigViewModel, value);
    }

    /// <summary>
    /// Gets or sets the value that determines whether the service configuration can be edited.
    /// </summary>
    public bool EnableEdit
    {
        get => this.enableEdit;
        set => this.SetProperty(ref this.enableEdit, value);
    }

    /// <summary>
    /// Gets the instance of <see cref="MELDEZOAssistantContext"/> that manage the context of the current assistant.
    /// </summary>
    public MELDEZOAssistantContext AssistantContext
    {
        get
        {
            this.assistantContext ??= this.ServiceProvider.GetService<MELDEZOAssistantContext>();
            return this.assistantContext;
        }
    }
    #endregion

    #region Metheds

    /// <inheritdoc/>
    protected override void OnAssignDialogParameters(params object[] parameters)
    {
        base.OnAssignDialogParameters(parameters);
        if (parameters.Length > 0)
        {
            this.ExtensionModel = parameters[0] as ExtensionModel;
        }

        if (this.ExtensionModel is null)
        {
            this.Deactive();
            return;
        }

        if (!this.ExtensionModel.AssistantExtension.EnableWhileServiceRunning && this.AssistantContext.IsServiceRunning)
        {
            this.EnableEdit = false;
        }

        this.ExtensionConfigView = this.ExtensionModel.AssistantExtension.GetView();
        this.ExtensionConfigViewModel = this.ExtensionConfigView.DataContext as IExtensionConfigViewModel;
        this.SaveCommand.NotifyCanExecuteChanged();
    }

    /// <inheritdoc/>
    protected override void OnExecuteSaveCommand(object parameter)
    {
        this.extensionConfigViewModel?.SaveConfig();
        base.OnExecuteSaveCommand(parameter);
    }

    /// <inheritdoc/>
    protected override bool OnCanExecuteSaveCommand(object parameter)
    {
        return this.EnableEdit;
    }

    #endregion
}

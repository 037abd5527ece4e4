/*
 * Base view models for the assistant screens and wizard pages. The non-generic assistant base
 * resolves the flash config manager, controller, license and assistant context from
 * ServiceProvider on first use. It derives DbName from the hub config's main connection string,
 * and keeps error and success lists that Validate rebuilds through the OnValidate hook. The
 * generic subclass adds an entity list, filled from GetAllEntities during construction, which the
 * add and remove commands edit through SelectedItem. The wizard base reads its hub config and
 * server IP from the region context, and each public navigation method delegates to an overridable
 * On* hook.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using MELDADEX.Central.Communication.Assistant.Components;
using MELDADEX.Central.Communication.Assistant.Helpers;
using MELDADEX.Central.Communication.Assistant.Models;
using MELDADEX.Central.Communication.Components;
using MELDADEX.Central.Communication.Helpers;
using MELDADEX.Central.Data.Models;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Communication.Flash.Controllers;
using MELDADEX.Communication.Flash.Events;
using MELDADEX.Communication.Flash.Managers;
using MELDADEX.Framework.MVVM;
using MELDADEX.Framework.UI;
using MELDADEX.Framework.UI.Helpers;
using MELDADEX.Framework.UI.MVVM;

namespace MELDADEX.Central.Communication.Assistant.Base
{
  public abstract class MELDEZOAssistantViewModelBase : ViewModelBase
  {
    /// <summary>
    /// Starts at -1 so that CurrentStoreID looks up the store ID on first read. If GetStoreID
    /// returns a negative value, the field stays unset and the lookup runs again on the next read.
    /// </summary>
    private int                                                     currentStoreID = -1;
    private ObservableRangeCollection<StoreModel>                   storeCollection;
    private string                                                  dbName;
    private MELDADEXFlashHubConfig                                       flashHubConfig;
    private IRMHFlashConfigManager                                  configManager;
    private IRMHFlashController                                     controller;
    private IRMHCLicense                                            license;
    private ObservableDictionaryList<string, string>                errors;
    private ObservableDictionaryList<string, string>                successes;
    private bool                                                    isBusy;
    private MELDEZOAssistantContext                                    assistantContext;
    
    public MELDEZOAssistantViewModelBase()
    {
    }

    public bool IsBusy { get { return isBusy; } set { SetProperty(ref isBusy, value, nameof(IsBusy)); } }

    public IRMHFlashConfigManager ConfigManager
    {
     get
     {
      if (configManager == null)
      {
       configManager = ServiceProvider.GetService<IRMHFlashConfigManager>();
      }

      return configManager;
     }
    }

    public IRMHFlashController Controller
    {
     get
     {
      if (controller == null)
      {
       controller = ServiceProvider.GetService<IRMHFlashController>();
      }

      return controller;
     }
    }

    public MELDADEXFlashHubConfig FlashHubConfig
    {
     get
     {
      // Falls back to the config manager's hub config only while no value is held. Once a value is
      // set, by this getter, by the setter or by a hub config change event, it is returned without
      // asking the manager again.
      if (flashHubConfig == null &&
          ConfigManager.HubConfig != null)
      {
       flashHubConfig = ConfigManager.HubConfig;
      }

      return flashHubConfig;
     }
     // When SetProperty reports this change through OnPropertyChanged, the override below reloads
     // DbName.
     set
     {
      SetProperty(ref flashHubConfig, value,
                   nameof(FlashHubConfig));
     }
    }

    public ObservableRangeCollection<StoreModel> StoreCollection
    {
     get
     {
      // Built once, on first read. It reads CurrentStoreID, so the first access may block on the
      // store ID lookup in GetStoreID.
      if (storeCollection == null)
      {
       storeCollection = new ObservableRangeCollection<StoreModel>();
       storeCollection.AddRange(GetStoreCollection());
      }

      return storeCollection;
     }
    }

    public int CurrentStoreID

    {
     get
     {
      if (currentStoreID < 0)
      {
       currentStoreID = GetStoreID();
      }
      return currentStoreID;
     }
    }

    public ObservableDictionaryList<string, string> Errors
    {
     get
     {
      if (errors == null)
      {
       errors = new ObservableDictionaryList<string, string>();
      }

      return errors;
     }
    }

    public ObservableDictionaryList<string, string> Successes
    {
     get
     {
      if (successes == null)
      {
       successes = new ObservableDictionaryList<string, string>();
      }

      return successes;
     }
    }

    public bool HasErrors
    {
     get { return (Errors.Count > 0); }
    }

    public bool HasSuccesses
    {
     get { return (Successes.Count > 0); }
    }

    public string DbName
    {
     get
     {
      // Null means not yet loaded, and LoadCurrentSettings fills it through the DbName setter.
      // With no hub config or a blank connection string it stays null, and every read tries again.
      if (dbName == null)
      {
       LoadCurrentSettings();
      }

      return dbName;
     }
     set { SetProperty(ref dbName, value, nameof(DbName)); }
    }

    public virtual bool IsClientApp
    {
     get { return false; }
    }

    public IRMHCLicense License
    {
     get
     {
      if (license == null)
      {
       license = ServiceProvider.GetService<IRMHCLicense>();
      }

      return license;
     }
    }

    public MELDEZOAssistantContext AssistantContext
    {
     get
     {
      if (assistantContext == null)
      {
       assistantContext = ServiceProvider.GetService<MELDEZOAssistantContext>();
      }

      return assistantContext;
     }
    }

    protected int StoreID { get; set; }

    public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

    /// <summary>
    /// Clears both lists, runs OnValidate, raises ErrorsChanged once per error key only when
    /// validation fails, then refreshes HasErrors and HasSuccesses. The clearing and the event
    /// raising go through ThreadHelper.RunInMainThread, while OnValidate runs on the calling
    /// thread.
    /// </summary>
    public bool Validate()
    {
     ThreadHelper.RunInMainThread(() =>
     {
      Errors.Clear();
      Successes.Clear();
     });

     var result = OnValidate();

     if (!result && ErrorsChanged != null)
     {
      ThreadHelper.RunInMainThread(() =>
      {
       foreach (var error in Errors)
       {
        ErrorsChanged(this, new DataErrorsChangedEventArgs(error.Key));
       }
      } );
     }

     OnPropertyChanged(nameof(HasErrors));
     OnPropertyChanged(nameof(HasSuccesses));

     return result;
    }

    protected virtual void ExecuteAddCommand(object parameter)
    {
    }

    protected virtual bool CanExecuteAddCommand(object parameter)
    {
     return true;
    }

    protected virtual void ExecuteRemoveCommand(object parameter)
    {
    }

    protected virtual bool CanExecuteRemoveCommand(object parameter)
    {
     return true;
    }

    protected virtual bool OnValidate()
    {
     return true;
    }

    protected virtual void AddError(string name, string error)
    {
     Errors.Add(name, error);

     OnPropertyChanged(nameof(HasErrors));
    }

    /// <summary>
    /// Keeps only the first error per name: once a name has an entry, later rules for it are
    /// skipped until Validate clears the list. It does not notify HasErrors itself; Validate raises
    /// that after OnValidate returns.
    /// </summary>
    protected virtual void ValidateProperty<TRule>(string name, object value) where TRule : ValidationRule
    {
     if (Errors.ContainsKey(name))
     {
      return;
     }

     var rule   = ValidationHelper.GetRule<TRule>();
     var result = rule.Validate(value, Thread.CurrentThread.CurrentCulture);

     if (!result.IsValid)
     {
      ThreadHelper.RunInMainThread(() =>
      {
       Errors.Add(name, result.ErrorContent?.ToString());
      } );
     }
    }

    protected virtual void OnHubConfigChanged(HubConfigChangedEventArgs args)
    {
     FlashHubConfig = args.NewConfig;
    }

    /// <summary>
    /// Example: a connection string whose Initial Catalog is Sales sets DbName to Sales. DbName is
    /// set through its setter rather than the field, so bindings are told of the change.
    /// </summary>
    protected virtual void LoadCurrentSettings()
    {
     if (FlashHubConfig != null && !string.IsNullOrWhiteSpace(FlashHubConfig.MainDatabaseConnectionString))
     {
      var builder = new System.Data.SqlClient.SqlConnectionStringBuilder(FlashHubConfig.MainDatabaseConnectionString);
      DbName = builder.InitialCatalog;
     }
    }

    protected override void OnPropertyChanged(string propertyName)
    {
     base.OnPropertyChanged(propertyName);

     // A new hub config may point at a different database, so DbName is derived again whenever
     // FlashHubConfig changes.
     if (propertyName.Equals(nameof(FlashHubConfig)))
     {
      LoadCurrentSettings();
     }
    }

    protected override void OnAddEventHandlers()
    {
     base.OnAddEventHandlers();

     // Hub config change events replace FlashHubConfig, and that in turn refreshes DbName.
     EventAggregator.Subscribe<HubConfigChangedEventArgs>(this, OnHubConfigChanged);
     EventAggregator.Subscribe<EventArgs>(this, OnLicenseChanged);
    }

    protected virtual void OnLicenseChanged(EventArgs args)
    {
     
    }

    /// <summary>
    /// Task.Run runs the lookup on a thread-pool thread, so it does not need the caller's
    /// synchronization context while GetResult blocks the caller until it completes. Exceptions
    /// come out of GetResult without an AggregateException wrapper.
    /// </summary>
    protected virtual int GetStoreID()
    {
     return Task.Run(async () => await StoreListHelper.GetCurrentStoreID() ).GetAwaiter().GetResult() ;
    }

    /// <summary>
    /// Uses CurrentStoreID, so overriding GetStoreID also changes which store list is loaded.
    /// </summary>
    protected virtual List<StoreModel> GetStoreCollection()
    {
     return StoreListHelper.GetStoreList( CurrentStoreID );
    }
  }

  public abstract class MELDEZOAssistantViewModelBase<T> : MELDEZOAssistantViewModelBase where T : class
  {
    private T                                  selectedItem;
    private ObservableRangeCollection<T>       internalEntityCollection;
    private ReadOnlyObservableCollection<T>    entityCollection;

    /// <summary>
    /// GetAllEntities is called from here, before a derived class's constructor body has run, so an
    /// override can't rely on state set in that body.
    /// </summary>
    public MELDEZOAssistantViewModelBase()
    {
     PopulateAllEntities();
    }

    public T SelectedItem
    {
     get { return selectedItem; }
     set { SetProperty(ref selectedItem, value, nameof(SelectedItem)); }
    }

    /// <summary>
    /// Read-only view over InternalEntityCollection. Changes made by the add and remove commands or
    /// by PopulateEntities show up here and raise change notifications, but callers can't edit the
    /// list through this view.
    /// </summary>
    public ReadOnlyObservableCollection<T> EntityCollection
    {
     get
     {
      if (entityCollection == null)
      {
       entityCollection = new ReadOnlyObservableCollection<T>(InternalEntityCollection);
      }

      return entityCollection;
     }
    }

    protected ObservableRangeCollection<T> InternalEntityCollection
    {
     get
     {
      if (internalEntityCollection == null)
      {
       internalEntityCollection = new ObservableRangeCollection<T>();
      }

      return internalEntityCollection;
     }
    }

    protected abstract IEnumerable<T> GetAllEntities();

    public void PopulateAllEntities()
    {
     OnPopulateAllEntities();
    }


    public void PopulateEntities(IEnumerable<T> entities)
    {
      OnPopulateEntities(entities);
    }

    /// <summary>
    /// A T passed as the parameter is added; any other parameter, including null, adds SelectedItem
    /// instead. In both cases SelectedItem is then replaced by a new object, so the added instance
    /// is no longer edited through the selection.
    /// </summary>
    protected override void ExecuteAddCommand(object parameter)
    {
     if (parameter is T)
     {
      InternalEntityCollection.Add((T) parameter);
     }
     else
     {
      InternalEntityCollection.Add(SelectedItem);
     }

     ClearSelectedItemValue();
    }

    /// <summary>
    /// Same parameter rule as ExecuteAddCommand: a T parameter is removed, and otherwise
    /// SelectedItem is removed.
    /// </summary>
    protected override void ExecuteRemoveCommand(object parameter)
    {
     if (parameter is T)
     {
      InternalEntityCollection.Remove((T) parameter);
     }
     else
     {
      InternalEntityCollection.Remove(SelectedItem);
     }

     ClearSelectedItemValue();
    }

    /// <summary>
    /// Uses CreateObject, so by default SelectedItem is not left null after an add, a remove or a
    /// populate.
    /// </summary>
    protected virtual void ClearSelectedItemValue()
    {
     SelectedItem = CreateObject();
    }

    protected virtual void OnPopulateAllEntities()
    {
     OnPopulateEntities(GetAllEntities());
    }

    /// <summary>
    /// Appends without clearing, so calling PopulateEntities after construction adds to the
    /// entities already loaded.
    /// </summary>
    protected virtual void OnPopulateEntities(IEnumerable<T> entities)
    {
     InternalEntityCollection.AddRange(entities);
     ClearSelectedItemValue();
    }

    /// <summary>
    /// Activator.CreateInstance&lt;T&gt; needs a public parameterless constructor and throws
    /// MissingMethodException without one, so a T that lacks one needs this method overridden.
    /// </summary>
    protected virtual T CreateObject()
    {
     return Activator.CreateInstance<T>();
    }
  }

  public abstract class MELDEZOWizardViewModelBase : ViewModelBase, IRMHCWizardContentViewModel, INotifyDataErrorInfo
  {
    private int                                  currentStoreID = -1;
    private ObservableRangeCollection<StoreModel>   storeCollection;
    private ObservableDictionaryList<string, string>    errors;
    private ObservableDictionaryList<string, string>    successes;

    public MELDEZOWizardViewModelBase()
    {
    }

    public string Title { get; protected set; }

    public string Description { get; protected set; }

    /// <summary>
    /// Null when the region context is missing or is not a MELDEZOWizardContext; FlashHubConfig and
    /// ServerIp then read as null.
    /// </summary>
    public virtual MELDEZOWizardContext WizardContext { get { return RegionContext as MELDEZOWizardContext; } }

    public MELDADEXFlashHubConfig FlashHubConfig { get { return WizardContext?.FlashHubConfig; } }

    public string ServerIp
    {
      get { return WizardContext?.ServerIp; }
      // Writes go into the wizard context object rather than a field of this view model. With no
      // context the value is dropped, and an unchanged value raises no notification.
      set
      {
        if (WizardContext != null &&
            WizardContext.ServerIp != value)
        {
          WizardContext.ServerIp = value;

          OnPropertyChanged(nameof(ServerIp));
        }
      }
    }

    public ObservableRangeCollection<StoreModel> StoreCollection
    {
     get
     {
      if (storeCollection == null)
      {
       storeCollection = new ObservableRangeCollection<StoreModel>();
       storeCollection.AddRange(GetStoreCollection());
      }

      return storeCollection;
     }
    }

    /// <summary>
    /// Same -1 sentinel as the assistant base: the ID is looked up on first read, and again on
    /// later reads while it stays negative.
    /// </summary>
    public int CurrentStoreID
    {
     get
     {
      if(currentStoreID < 0)
      {
       currentStoreID = GetStoreID();
      }
      return currentStoreID;
     }
    }

    public bool HasErrors {  get { return ( Errors.Count > 0 ); } }

    public bool HasSuccesses { get { return ( Successes.Count > 0 ); } }

    public ObservableDictionaryList<string, string> Errors
    {
      get
      {
        if ( errors == null )
        {
          errors = new ObservableDictionaryList<string, string>();
        }

        return errors;
      }
    }

    public ObservableDictionaryList<string, string> Successes
    {
      get
      {
        if ( successes == null )
        {
          successes = new ObservableDictionaryList<string, string>();
        }

        return successes;
      }
    }

    public virtual bool IsClientApp
    {
      get { return false; }
    }

    public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

    /// <summary>
    /// Each public navigation method delegates to an On* hook that returns true by default, so a
    /// page that overrides none of them lets the wizard move in both directions.
    /// </summary>
    public bool CanMoveBack()
    {
      return OnCanMoveBack();
    }

    public bool CanMoveNext()
    {
      return OnCanMoveNext();
    }

    /// <summary>
    /// Unlike the assistant base, this version clears the lists and raises ErrorsChanged on the
    /// calling thread.
    /// </summary>
    public bool Validate()
    {
      Errors.Clear();
      Successes.Clear();

      var result = OnValidate();

      if ( !result && ErrorsChanged != null )
      {
        foreach ( var error in Errors )
        {
          ErrorsChanged( this, new DataErrorsChangedEventArgs( error.Key ) );
        }
      }

      OnPropertyChanged( nameof( HasErrors ) );
      OnPropertyChanged( nameof( HasSuccesses ) );

      return result;
    }

    public bool MoveNext()
    {
      return OnMoveNext();
    }

    public bool MoveBack()
    {
      return OnMoveBack();
    }

    /// <summary>
    /// Yields at most one entry, the one stored under propertyName, so properties without an error
    /// produce an empty sequence.
    /// </summary>
    public IEnumerable GetErrors( string propertyName )
    {
      if ( Errors.ContainsKey( propertyName ) )
      {
        yield return Errors[ propertyName ];
      }
    }

    protected virtual bool OnCanMoveBack()
    {
      return true;
    }

    protected virtual bool OnCanMoveNext()
    {
      return true;
    }

    protected virtual bool OnValidate()
    {
      return true;
    }

    protected virtual bool OnMoveBack()
    {
      return true;
    }

    protected virtual bool OnMoveNext()
    {
      return true;
    }

    protected virtual int GetStoreID()
    {
      return Task.Run(async () => await MELDADEX.Central.Communication.Helpers.StoreListHelper.GetCurrentStoreID() ).GetAwaiter().GetResult() ;
    }

    protected virtual List<StoreModel> GetStoreCollection()
    {
      return MELDADEX.Central.Communication.Helpers.StoreListHelper.GetStoreList( CurrentStoreID );
    }

    /// <summary>
    /// The first error per name wins until Validate clears the list, and no HasErrors notification
    /// is raised here.
    /// </summary>
    protected virtual void ValidateProperty<TRule>(string name, object value) where TRule : ValidationRule
    {
      if ( Errors.ContainsKey( name ) )
      {
        return;
      }

      var rule   = ValidationHelper.GetRule<TRule>();
      var result = rule.Validate( value, Thread.CurrentThread.CurrentCulture );

      if ( !result.IsValid )
      {
        Errors.Add( name, result.ErrorContent?.ToString() );
      }
    }

    protected virtual void AddError( string name, string error )
    {
      Errors.Add( name, error );

      OnPropertyChanged( nameof( HasErrors ) );
    }

    /// <summary>
    /// A new region context can mean a different wizard context, so WizardContext is re-announced,
    /// and the override below also refreshes FlashHubConfig and ServerIp.
    /// </summary>
    protected override void OnRegionContextChanged(object value)
    {
      base.OnRegionContextChanged( value );

      OnPropertyChanged( nameof( WizardContext ) );
    }

    protected override void OnPropertyChanged(string propertyName)
    {
      base.OnPropertyChanged( propertyName );

      if(propertyName == nameof(WizardContext))
      {
        OnPropertyChanged( nameof( FlashHubConfig ) );
        OnPropertyChanged( nameof( ServerIp ) );
      }
    }
  }
}

using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Helpers;
using MELDADEX.Framework.Structural;
using MELDADEX.Framework.Structural.Data;

namespace MELDADEX.Framework.Factories;

public abstract class MELDADEXSqlFactoryBase : MELDADEXInitializableComponent<MELDADEXSqlFactoryInitArgument>, IRMHDataFactory
{
	public abstract string TableName { get; }

	public string ConnectionString => InitArgument.ConnectionString;

	public abstract Task<bool> Update( IRMHDataModel model );

	public abstract Task<bool> Insert( IRMHDataModel model );

	public abstract IRMHDataModel GetNewItem();

	public abstract Task<IRMHDataModel> GetItemByKey( object key );

	public abstract Task<IEnumerable<IRMHDataModel>> GetAllModels();

	public abstract Task ReloadData();

	public abstract void CleanCache();

    public virtual bool ShouldInsertKey => true;

    public bool HasTable()
    {
        var result = DataHelpers.ExecuteScalar( ConnectionString, $"EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES where TABLE_NAME = '{SqlValueHelper.QualifyStringValueForQuery( TableName )}' AND TABLE_SCHEMA = 'dbo')" );

        return result?.ToString() == "True";
    }
}

public abstract class MELDADEXSqlFactoryBase<T> : MELDADEXSqlFactoryBase, IRMHSqlFactory<T> where T : class, IRMHDataModel, new()
{
	#region fields
	/// <summary>
	/// The is dirty
	/// </summary>
	private bool isDirty = true;
	#endregion

	#region Properties
	private ConcurrentDictionary<object, T> internalModels;

	/// <summary>
	/// Gets the internal models.
	/// </summary>
	/// <value>
	/// The internal models.
	/// </value>
	protected ConcurrentDictionary<object, T> InternalModels
	{
		get
		{
			if ( this.internalModels == null )
			{
				this.internalModels = new ConcurrentDictionary<object, T>();
			}

			return this.internalModels;
		}
	}

	/// <summary>
	/// Gets or sets a value indicating whether this instance is in getting data.
	/// </summary>
	/// <value>
	///   <c>true</c> if this instance is in getting data; otherwise, <c>false</c>.
	/// </value>
	protected bool IsInGettingData { get; set; }

	/// <summary>
	/// Gets a value indicating whether this instance is data factory.
	/// </summary>
	/// <value>
	///   <c>true</c> if this instance is data factory; otherwise, <c>false</c>.
	/// </value>
	protected virtual bool IsDataFactory => true;

	/// <summary>
	/// Gets or sets a value indicating whether this instance is dirty.
	/// </summary>
	/// <value>
	///   <c>true</c> if this instance is dirty; otherwise, <c>false</c>.
	/// </value>
	protected bool IsDirty
	{
		get
		{
			return this.isDirty;
		}
		set
		{
			if ( this.isDirty != value )
			{
				this.isDirty = value;
			}
		}
	}

	/// <summary>
	/// Gets or sets a value indicating whether this instance is data filled.
	/// </summary>
	/// <value>
	///   <c>true</c> if this instance is data filled; otherwise, <c>false</c>.
	/// </value>
	protected bool IsDataFilled { get; set; }
	#endregion

	#region Methods

	/// <summary>
	/// Insert data.
	/// </summary>
	/// <param name="model"></param>
	/// <returns></returns>
	public async Task<bool> Insert( T model )
	{
		var result = await OnInsert( model );
		if ( result )
		{
			this.InternalModels.TryAdd( model.Key, model );
		}

		return result;
	}

	/// <inheritdoc />
	public override async Task<bool> Insert( IRMHDataModel model )
	{
		return await Insert( (T)model );
	}

	/// <summary>
	/// Update data.
	/// </summary>
	/// <param name="model"></param>
	/// <returns></returns>
	public async Task<bool> Update( T model )
	{
		return await OnUpdate( model );
	}

	/// <inheritdoc />
	public override async Task<bool> Update( IRMHDataModel model )
	{
		return await Update( (T)model );
	}

	/// <summary>
	/// Delete data.
	/// </summary>
	/// <param name="model"></param>
	/// <returns></returns>
	public async Task<bool> Delete( T model )
	{
		var result = await OnDelete( model );
		if ( result )
		{
			this.InternalModels.TryRemove( model.Key, out var value );
		}

		return result;
	}

	/// <summary>
	/// Deletes the specified models.
	/// </summary>
	/// <param name="models">The models.</param>
	/// <returns></returns>
	public async Task<bool> Delete( IEnumerable<T> models )
	{
		var deletedModels = new List<T>();

		foreach ( var model in models )
		{
			if ( await OnDelete( model ) )
				deletedModels.Add( model );
		}

		if ( deletedModels.Count > 0 )
		{
			foreach ( var model in deletedModels )
			{
				this.InternalModels.TryRemove( model.Key, out var value );
			}
		}

		return deletedModels.Count > 0;
	}

	/// <summary>
	/// Gets all.
	/// </summary>
	/// <returns></returns>
	public async Task<List<T>> GetAll()
	{
		if ( this.IsInGettingData )
		{
			if ( this.internalModels == null )
				return null;

			return this.InternalModels.Values.ToList();
		}

		this.IsInGettingData = true;

		try
		{
			return await this.OnGetAll();
		}
		finally
		{
			this.IsInGettingData = false;
		}
	}

	/// <summary>
	/// Gets the specific items based on the key.
	/// </summary>
	/// <param name="key">The key.</param>
	/// <returns></returns>
	public Task<T> GetSpecificItemByKey( object key )
	{
		return this.OnGetItemByKey( key );
	}

	/// <inheritdoc />
	public override async Task<IRMHDataModel> GetItemByKey( object key )
	{
		return await GetSpecificItemByKey( key );
	}

	/// <summary>
	/// Get new item.
	/// </summary>
	/// <returns></returns>
	public T GetNewSpecificItem()
	{
		var model = this.OnGetNewItem();
		model.HasChanged = false;

		return model;
	}

	/// <inheritdoc />
	public override IRMHDataModel GetNewItem()
	{
		return this.GetNewSpecificItem();
	}

	/// <summary>
	/// Reloads the data.
	/// </summary>
	public override async Task ReloadData()
	{
		this.IsDirty = false;
		this.InternalModels.Clear();

		AddRange( await GetAll() );
	}

	/// <summary>
	/// Gets the items.
	/// </summary>
	/// <param name="predicate">The predicate.</param>
	/// <returns></returns>
	public async Task<IEnumerable<T>> GetItems( System.Func<T, bool> predicate )
	{
		var items = await GetItems();
		return items.Where( predicate );
	}

	/// <summary>
	/// Gets the items.
	/// </summary>
	/// <returns></returns>
	public async Task<IEnumerable<T>> GetItems()
	{
		if ( this.IsDirty )
		{
			await FillUpAllItems();
			this.IsDirty = false;
		}

		return this.InternalModels.Values.ToList();
	}

	/// <summary>
	/// Gets the first.
	/// </summary>
	/// <returns></returns>
	public Task<T> GetFirst()
	{
		return this.OnGetFirst();
	}

	/// <inheritdoc />
	public override async Task<IEnumerable<IRMHDataModel>> GetAllModels()
	{
		return (await GetItems()).OfType<IRMHDataModel>();
	}

	/// <inheritdoc />
	public override void CleanCache()
	{
		this.InternalModels.Clear();
		this.IsDirty = true;
		this.IsDataFilled = false;
	}

	/// <summary>
	/// Fills up all items.
	/// </summary>
	/// <returns></returns>
	protected virtual async Task FillUpAllItems()
	{
		if ( this.IsDataFilled )
			return;

		var items = await GetAll();

		await FillUpItems( items );
		this.IsDataFilled = true;
	}

	/// <summary>
	/// Fills up items coming from the query.
	/// </summary>
	/// <param name="items">The items.</param>
	/// <returns></returns>
	protected virtual async Task FillUpItems( IEnumerable<T> items )
	{
		if ( items == null || !items.Any() )
			return;

		if ( InternalModels.Count == 0 )
		{
			//add range
			AddRange( items );
		}
		else if ( items.Count() <= 200 )
		{
			var itemsNotInCollection = items.Where( o => InternalModels.All( i => !Equals( i.Key, o.Key ) ) ).ToList();

			AddRange( itemsNotInCollection );
		}
		else
		{
			//if data is over 200 units, just reload the data... it will be faster that way
			await ReloadData();
		}
	}

	/// <summary>
	/// Adds the range.
	/// </summary>
	/// <param name="models">The models.</param>
	protected virtual void AddRange( IEnumerable<T> models )
	{
		foreach ( var model in models )
		{
			this.InternalModels.TryAdd( model.Key, model );
		}
	}

	/// <summary>
	/// Called when [get item by key].
	/// </summary>
	/// <param name="key">The key.</param>
	/// <returns></returns>
	protected async Task<T> OnGetItemByKey( object key )
	{
		var items = await GetItems();
		return items.FirstOrDefault( o => o.Key.Equals( key ) );
	}

	/// <summary>
	/// Called when [insert].
	/// </summary>
	/// <param name="model">The model.</param>
	/// <returns></returns>
	protected virtual async Task<bool> OnInsert( T model )
	{
		return await DataHelpers.InsertData( this.ConnectionString, model, this.TableName, null, ShouldInsertKey ) > 0;
	}

	/// <summary>
	/// Called when [update].
	/// </summary>
	/// <param name="model">The model.</param>
	/// <returns></returns>
	protected virtual async Task<bool> OnUpdate( T model )
	{
		return await DataHelpers.UpdateData( this.ConnectionString, model, this.TableName, null );
	}

	/// <summary>
	/// Called when [delete].
	/// </summary>
	/// <param name="model">The model.</param>
	/// <returns></returns>
	protected virtual async Task<bool> OnDelete( T model )
	{
		return await DataHelpers.DeleteData( this.ConnectionString, model, this.TableName );
	}

	/// <summary>
	/// Deletes the specified models.
	/// </summary>
	/// <param name="models">The models.</param>
	/// <returns></returns>
	protected virtual async Task<bool> OnDelete( IEnumerable<T> models )
	{
		return await DataHelpers.DeleteMultipleData( this.ConnectionString, models.ToList(), this.TableName );
	}

	/// <summary>
	/// called when [get all].
	/// </summary>
	/// <returns></returns>
	protected async Task<List<T>> OnGetAll()
	{
		return await GetItems( $"SELECT * FROM {TableName}" );
	}

	/// <summary>
	/// Calls when [get items] is queried.
	/// </summary>
	/// <param name="query"></param>
	/// <returns></returns>
	protected virtual async Task<List<T>> GetItems( string query )
	{
		return await DataHelpers.Map<T>( ConnectionString, query );
	}

	/// <summary>
	/// Called when [get new item].
	/// </summary>
	/// <returns></returns>
	protected virtual T OnGetNewItem()
	{
		return new T();
	}

	/// <summary>
	/// Called when [get first].
	/// </summary>
	/// <returns></returns>
	protected virtual async Task<T> OnGetFirst()
	{
		var result = await GetItems( $"SELECT TOP(1) * FROM [{TableName}]" );

		return result?.FirstOrDefault();
	}

	#endregion
}

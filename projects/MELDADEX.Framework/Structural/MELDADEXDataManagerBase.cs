/*
 * Routes each data-model operation to a factory registered under the model's type. Initialization
 * clears the map and then calls the derived class's OnRegisterFactories, which registers one
 * factory per model type through OnRegisterFactory. After that, each public call (insert, update,
 * delete, the queries and new-item creation) forwards to an overridable On* hook. Each hook looks
 * up the factory by typeof(T) and passes the call on to it. Because the public methods only
 * delegate, derived classes change behaviour by overriding the hooks.
 */
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Structural.Data;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MELDADEX.Framework.Structural
{
    public abstract class MELDADEXDataManagerBase<TArgs> : MELDADEXInitializableComponent<TArgs>, IRMHDataManager<TArgs> where TArgs : MELDADEXManagerInitArgument
    {
        #region Fields

        /// <summary>
        /// Keyed by model type, and each value was registered as the generic factory for that same
        /// type, which is what lets GetFactory cast it back.
        /// </summary>
        private Dictionary<Type, IRMHDataFactory> tableFactory = new Dictionary<Type, IRMHDataFactory>();

        #endregion Fields

        #region Properties

        protected Dictionary<Type, IRMHDataFactory> TableFactory => this.tableFactory;

        #endregion Properties

        #region Methods

        public async Task<bool> InsertModel<T>(T model) where T : IRMHDataModel, new() => await this.OnInsertModel(model);

        public async Task<bool> UpdateModel<T>(T model) where T : IRMHDataModel, new() => await this.OnUpdateModel(model);

        public async Task<bool> DeleteModel<T>(T model) where T : IRMHDataModel, new() => await this.OnDeleteModel(model);

        public T GetNewItem<T>() where T : IRMHDataModel, new() => this.OnGetNewItem<T>();

        public Task<IEnumerable<T>> GetItems<T>(Func<T, bool> predicate) where T : IRMHDataModel, new() => this.OnGetItems(predicate);

        public Task<IEnumerable<T>> GetItems<T>() where T : IRMHDataModel, new() => this.OnGetItems<T>();

        public Task<T> GetFirstModel<T>() where T : IRMHDataModel, new() => this.OnGetFirstModel<T>();

        /// <summary>
        /// Dictionary.Add throws ArgumentException if a factory for T is already present, so each
        /// model type may be registered only once per initialization.
        /// </summary>
        protected virtual void OnRegisterFactory<T>(IRMHDataFactory<T> factory) where T : IRMHDataModel, new()
        {
            this.tableFactory.Add(typeof(T), factory);
        }

        protected override void OnInitialize(TArgs argument)
        {
            base.OnInitialize(argument);

            // Clearing first lets Initialize run again without duplicate-key errors when
            // OnRegisterFactories registers the same factories a second time.
            this.tableFactory.Clear();
            this.OnRegisterFactories();
        }

        /// <summary>
        /// Returns null when no factory is registered for T. The On* hooks below call straight
        /// through the result, so every T used with them must have been registered in
        /// OnRegisterFactories.
        /// </summary>
        protected IRMHDataFactory<T> GetFactory<T>() where T : IRMHDataModel, new()
        {
            var type = typeof(T);
            if (this.tableFactory.ContainsKey(type))
            {
                return this.tableFactory[type] as IRMHDataFactory<T>;
            }

            return null;
        }

        protected abstract void OnRegisterFactories();

        protected virtual Task<bool> OnInsertModel<T>(T model) where T : IRMHDataModel, new()
        {
            var tableFactory = this.GetFactory<T>();
            return tableFactory.Insert(model);
        }

        protected virtual Task<bool> OnUpdateModel<T>(T model) where T : IRMHDataModel, new()
        {
            var tableFactory = this.GetFactory<T>();
            return tableFactory.Update(model);
        }

        protected virtual Task<bool> OnDeleteModel<T>(T model) where T : IRMHDataModel, new()
        {
            var tableFactory = this.GetFactory<T>();
            return tableFactory.Delete(model);
        }

        protected virtual Task<IEnumerable<T>> OnGetItems<T>(Func<T, bool> predicate) where T : IRMHDataModel, new()
        {
            var tableFactory = this.GetFactory<T>();
            return tableFactory.GetItems(predicate);
        }

        protected virtual Task<IEnumerable<T>> OnGetItems<T>() where T : IRMHDataModel, new()
        {
            var tableFactory = this.GetFactory<T>();
            return tableFactory.GetItems();
        }

        protected virtual Task<T> OnGetFirstModel<T>() where T : IRMHDataModel, new()
        {
            var tableFactory = this.GetFactory<T>();
            return tableFactory.GetFirst();
        }

        protected virtual T OnGetNewItem<T>() where T : IRMHDataModel, new()
        {
            var tableFactory = this.GetFactory<T>();
            return tableFactory.GetNewSpecificItem();
        }

        #endregion Methods
    }
}

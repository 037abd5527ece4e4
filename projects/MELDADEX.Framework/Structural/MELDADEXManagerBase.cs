/*
 * A keyed registry of components that is initialized like other framework components. The
 * constructor wraps the private dictionary in a read-only view, so derived classes see every
 * change through Components but change contents only through the On* hooks. The public methods
 * just forward to those hooks.
 */
using MELDADEX.Framework.Arguments;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MELDADEX.Framework.Structural
{
    public abstract class MELDADEXManagerBase<Tkey, T, TArgs> : MELDADEXInitializableComponent<TArgs>, IRMHManager<Tkey, T, TArgs>
        where T : IRMHComponent where TArgs : MELDADEXManagerInitArgument
    {
        #region Fields

        private readonly Dictionary<Tkey, T> internalComponents;
        private readonly ReadOnlyDictionary<Tkey, T> components;

        #endregion Fields

        #region Constructors

        protected MELDADEXManagerBase()
        {
            this.internalComponents = new Dictionary<Tkey, T>();
            // The view wraps the dictionary rather than copying it, so it is built once and always
            // shows the current contents.
            this.components = new ReadOnlyDictionary<Tkey, T>(this.internalComponents);
        }

        #endregion Constructors

        #region Properties

        protected ReadOnlyDictionary<Tkey, T> Components => this.components;

        #endregion Properties

        #region Methods

        public void Register(Tkey key, T component) => this.OnRegister(key, component);

        public void Unregister(Tkey key) => this.OnUnregister(key);

        public bool Contains(Tkey key) => this.OnContains(key);

        public T Get(Tkey key) => this.OnGet(key);

        protected virtual void OnRegister(Tkey key, T component)
        {
            // Registering an existing key is ignored and the first component stays, so to replace
            // one, unregister it first.
            if (this.internalComponents.ContainsKey(key) == false)
            {
                this.internalComponents.Add(key, component);
            }
        }

        protected virtual void OnUnregister(Tkey key)
        {
            this.internalComponents.Remove(key);
        }

        protected virtual bool OnContains(Tkey key)
        {
            return this.internalComponents.ContainsKey(key);
        }

        protected virtual T OnGet(Tkey key)
        {
            // The indexer throws KeyNotFoundException for an unknown key, so check with Contains
            // first.
            return this.internalComponents[key];
        }

        #endregion Methods
    }

    public abstract class MELDADEXManagerBase<Tkey, T> : MELDADEXManagerBase<Tkey, T, MELDADEXManagerInitArgument> where T : IRMHComponent
    {
    }
}

/*
 * Base component that keeps its typed init argument and exposes that argument's logger. The
 * untyped Initialize checks the argument's runtime type and passes it to the typed overload, which
 * stores it, runs OnInitialize, and then sets IsInitialized.
 */
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Logger;
using MELDADEX.Framework.Structural;
using System;

namespace MELDADEX.Framework.Structural
{
    public abstract class MELDADEXInitializableComponent<T> : IRMHInitializableComponent<T> where T : MELDADEXInitArgument
    {
        protected T InitArgument { get; private set; }
        /// <summary>
        /// Reads through the stored argument, so using Logger before Initialize throws
        /// NullReferenceException.
        /// </summary>
        protected IRMHLogger Logger => InitArgument.Logger;

        public bool IsInitialized { get; private set; }

        public void Initialize(MELDADEXArgument argument)
        {
            if (!(argument is T config))
            {
                throw new Exception(string.Format("{0} cannot initialize with {1}", GetType(), argument.GetType()));
            }
            Initialize(config);
        }

        public void Initialize(T argument)
        {
            InitArgument = argument;
            OnInitialize(argument);
            // If OnInitialize throws, IsInitialized stays false even though InitArgument is
            // already set.
            IsInitialized = true;
        }

        public void Dispose()
        {
            OnDispose();
            GC.SuppressFinalize(this);
        }

        protected virtual void OnInitialize(T argument)
        {
        }

        protected virtual void OnDispose()
        {
        }
    }
}

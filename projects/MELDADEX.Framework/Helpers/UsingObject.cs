using System;

namespace MELDADEX.Framework.Helpers
{
    public class UsingObject : IDisposable
    {
        private readonly Action disposeAction;

        /// <summary>
        /// Initializes a new instance of the <see cref="UsingObject"/> class.
        /// </summary>
        /// <param name="disposeAction">The dispose action.</param>
        public UsingObject(Action disposeAction)
        {
            this.disposeAction = disposeAction;
        }
        #region IDisposable Members

        /// <summary>
        /// Invokes the dispose action.
        /// </summary>
        public void Dispose()
        {
            disposeAction?.Invoke();
        }

        #endregion
    }
}

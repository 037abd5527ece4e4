/*
 * Defines the client side of calls between services: a proxy bound, through its initialization
 * argument, to a source service and a target service's configuration. Its public Send,
 * SendMultiple, Feedback and Handshake methods mostly forward to abstract hooks that subclasses
 * implement for the actual transport. The source and target names, IDs and URL are read live from
 * InitArgument, so they are meaningful only after initialization. The handshake package is copied
 * from the argument during OnInitialize.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MELDADEX.Framework.Arguments;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Framework.Structural
{
    /// <summary>
    /// Fixes the argument type to MELDADEXServiceProxyInitArgument for proxies that need no custom
    /// argument.
    /// </summary>
    public abstract class MELDADEXProxy<T>: MELDADEXProxy<T, MELDADEXServiceProxyInitArgument>, IRMHProxy<T> where T : MELDADEXServiceConfig
    {
        
    }

    public abstract partial class MELDADEXProxy<T, TArgument>: MELDADEXInitializableComponent<TArgument>, IRMHProxy<T, TArgument>  
        where T : MELDADEXServiceConfig where TArgument: MELDADEXServiceProxyInitArgument
    {
        #region Properties
        public bool IsHandshaked { get; protected set; }
        public IRMHHandshakeDataTransferObject HandshakeDTO { get; set; }
        public string FromServiceName { get => InitArgument.FromServiceName; }
        public System.Guid FromServiceID { get => InitArgument.FromServiceID; }
        public string ToServiceName { get => InitArgument.ToServiceName; }
        /// <summary>
        /// Casts the stored config to T, so a config of another type fails with
        /// InvalidCastException on first access.
        /// </summary>
        public T ToServiceConfig { get => (T)InitArgument.ToServiceConfig; }
        public string ToFullUrl { get => ToServiceConfig.FullUrl; }
        public System.Guid ToServiceID { get => ToServiceConfig.ComponentID; }
        protected virtual System.TimeSpan LifeTime { get; set; } = System.TimeSpan.FromMinutes(30);
        protected virtual System.DateTime NextHandshakeTime { get; set; }
        protected bool IsShaking { get; set; }
        #endregion Properties

        #region Logic
        public Task<IRMHServiceResult> Send(IRMHDataTransferObject package)
        {
            return OnSend(package);
        }

        public Task<List<IRMHServiceResult>> SendMultiple(List<IRMHDataTransferObject> packages)
        {
            return OnSend(packages);
        }

        public Task<IRMHServiceResult> Send(IRMHDataTransferObject package, System.Action<IRMHDataTransferObject, IRMHServiceResult> onCompleted)
        {
            return OnSend(package, onCompleted);
        }

        public Task<List<IRMHServiceResult>> SendMultiple(List<IRMHDataTransferObject> packages, System.Action<List<IRMHDataTransferObject>, List<IRMHServiceResult>> onCompleted)
        {
            // A null or empty list returns an empty result without calling OnSend or onCompleted;
            // the overload without a callback passes such lists straight to OnSend.
            if (packages == null || packages.Count == 0)
            {
                return Task.FromResult<List<IRMHServiceResult>>(new());
            }
            return OnSend(packages, onCompleted);
        }

        public Task<IRMHServiceResult> Feedback(IRMHDataTransferObject package)
        {
            return OnFeedback(package);
        }


        public Task<IRMHServiceResult> Feedback(IRMHDataTransferObject package, System.Action<IRMHDataTransferObject, IRMHServiceResult> onCompleted)
        {
            return OnFeedback(package, onCompleted);
        }

        public IRMHServiceResult Handshake() {
            // Uses the package copied in OnInitialize or assigned later through HandshakeDTO;
            // without one it throws instead of reaching OnHandshake.
            if(HandshakeDTO == null)
            {
                throw new System.Exception("Must assign Handshake DTO before call Handshake.");
            }

            return OnHandshake(HandshakeDTO); 
        }

        public IRMHServiceResult Handshake(IRMHHandshakeDataTransferObject package)
        {
            return OnHandshake(package);
        }

        protected override void OnInitialize(TArgument argument)
        {
            // The base initialization runs first, so InitArgument is read only after the base
            // class has processed the argument.
            base.OnInitialize(argument);

            this.HandshakeDTO = InitArgument.HandshakeDTO;
        }

        /// <summary>
        /// Transport hooks for subclasses; the callbacks default to null, so implementations must
        /// handle calls made without one.
        /// </summary>
        protected abstract Task<IRMHServiceResult> OnSend(IRMHDataTransferObject package, System.Action<IRMHDataTransferObject, IRMHServiceResult> onCompleted = null);
        protected abstract Task<List<IRMHServiceResult>> OnSend(List<IRMHDataTransferObject> packages, System.Action<List<IRMHDataTransferObject>, List<IRMHServiceResult>> onCompleted = null);
        protected abstract Task<IRMHServiceResult> OnFeedback(IRMHDataTransferObject package, System.Action<IRMHDataTransferObject, IRMHServiceResult> onCompleted = null);
        protected abstract IRMHServiceResult OnHandshake(IRMHHandshakeDataTransferObject package);

        #endregion Logic
    }
}

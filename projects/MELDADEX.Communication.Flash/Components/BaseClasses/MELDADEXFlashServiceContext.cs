/*
 * Holds state shared by a flash service: its current state with a text description, a queue of
 * pending packages and the proxies it knows.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components.Services;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Communication.Flash.Components.BaseClasses
{
    public class MELDADEXFlashServiceContext : MELDADEXFlashComponent<MELDADEXFlashServiceContextInitArgument>, IRMHFlashServiceContext
    {
        #region Properties
        public string StateDescription { get; set; }
        /// <summary>
        /// Starts as Starting until some caller assigns another state.
        /// </summary>
        public MELDADEXFlashServiceState State { get; set; } = MELDADEXFlashServiceState.Starting;
        /// <summary>
        /// ConcurrentQueue lets several threads enqueue and dequeue packages without extra locking.
        /// </summary>
        public ConcurrentQueue<IRMHDataTransferObject> PackageQueue { get; } = new ConcurrentQueue<IRMHDataTransferObject>();
        /// <summary>
        /// Keyed by Guid; Dictionary.Add throws on a duplicate key, while the indexer replaces the
        /// existing entry.
        /// </summary>
        public Dictionary<Guid, IRMHFlashServiceProxy> Proxies { get; } = new Dictionary<Guid, IRMHFlashServiceProxy>();
        #endregion

        public MELDADEXFlashServiceContext()
        {
        }
    }
}

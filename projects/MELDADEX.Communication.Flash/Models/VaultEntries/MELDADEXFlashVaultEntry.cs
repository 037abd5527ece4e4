namespace MELDADEX.Communication.Flash.Models.VaultEntries
{
    using MELDADEX.Communication.Flash.Components;
    using MELDADEX.Framework.Structural;
    using System;

    /// <summary>
    /// Base class for all Flash vault entry.
    /// </summary>
    public abstract class MELDADEXFlashVaultEntry : MELDADEXVaultEntry, IRMHFlashVaultEntry
    {

        /// <summary>
        /// Creates new <see cref="MELDADEXFlashVaultEntry"/>
        /// </summary>
        protected MELDADEXFlashVaultEntry()
        {

        }

        /// <summary>
        /// Syncronization digests of merged pakage.
        /// </summary>
        public Guid SyncGuid { get; set; }
    }
}

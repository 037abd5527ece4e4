/*
 * A vault entry that also carries a sync Guid, which can be read and set.
 */
using System;
using MELDADEX.Framework.Structural;

namespace MELDADEX.Communication.Flash.Components;

public interface IRMHFlashVaultEntry: IRMHVaultEntry
{
    Guid SyncGuid { get; set; }
}

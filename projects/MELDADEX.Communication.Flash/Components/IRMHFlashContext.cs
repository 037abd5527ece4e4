/*
 * Declares what a Flash context offers its components: the hub config and current destination, the
 * vault and cache managers, lookups from a destination to its broken-down destinations and related
 * vaults, status and job-count tables, and methods that take sync, disconnect, handshake and hub
 * status signals.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Communication.Flash.Managers;
using MELDADEX.Communication.Flash.Models;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Framework.Service;
using MELDADEX.Framework.Structural;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Communication.Flash.Components;

/// <summary>
/// Interface for a Flash context.
/// </summary>
public interface IRMHFlashContext : IRMHFlashComponent<MELDADEXFlashContextInitArgument>
{
    MELDADEXFlashHubConfig Config { get; }
    Destination CurrentDestination { get; }
    IRMHFlashVaultManager VaultManager { get; }
    IRMHFlashMemoryCacheManager CacheManager { get; }
    IEnumerable<Destination> BreakdownDestination(Destination destination);
    IEnumerable<IRMHFlashVault> GetRelatedVaults(Destination destination);
    List<MELDADEXFlashServiceConfig> RelatedServices { get; }
    /// <summary>
    /// Read-only views, so callers cannot change these statuses through the property;
    /// UpdateOverseaHubStatus is the member that takes a new oversea hub status.
    /// </summary>
    ReadOnlyDictionary<Guid, MELDADEXFlashSubServiceStatus> SubServiceStatuses { get; }
    ReadOnlyDictionary<Destination, MELDADEXFlashOverseaHubStatus> OverseaHubStatuses { get; }
    /// <summary>
    /// Unlike the status tables, these are plain dictionaries keyed by destination, so callers can
    /// change the counts directly.
    /// </summary>
    Dictionary<Destination, int> PendingJobsCount { get; }
    Dictionary<Destination, int> FailedJobsCount { get; }
    void GotSyncSignal(Destination destination);
    void GotDisconnectedSignal(Destination destination);
    void UpdateOverseaHubStatus(MELDADEXFlashOverseaHubStatus overseaHubStatus);
    void RequestSubServiceHostingStatus();
    void GotHandshakeSignal(IRMHHandshakeDataTransferObject package);
}

using System;
using System.Collections.Generic;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Communication.Flash.Models.VaultEntries;
using MELDADEX.Framework.Structural;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Communication.Flash.Components;

public interface IRMHFlashVault : IRMHVault<MELDADEXFlashVaultInitArgument>
{
    bool IsFailedVaultExists();
    /// <summary>
    /// Get the first available business object holder in vault.
    /// </summary>
    /// <returns>First available <see cref="BusinessObjectHolder"/>.</returns>
    BusinessObjectHolder GetFirstAvailableBO();
    /// <summary>
    /// Get the top available business object holder in vault.
    /// </summary>
    /// <returns>Top available <see cref="BusinessObjectHolder"/>.</returns>
    IEnumerable<BusinessObjectHolder> GetTopAvailableBO(int count);

    /// <summary>
    /// Release the waiting packages in the vault by <paramref name="groupId"/>.
    /// </summary>
    /// <param name="groupId">The group id of the packages to release.</param>
    void ReleaseWaitingPackages(Guid groupId);

    /// <summary>
    /// This method is called when a business object holder processing is done.
    /// </summary>
    /// <param name="boHolder">The business object holder that is processed.</param>
    /// <param name="exception">The exception that occurred during processing.</param>
    /// <param name="jobFailedType">The type of job failure.</param>
    void BusinessObjectHolderProcessed(BusinessObjectHolder boHolder, Exception exception, JobFailedTypeEnum jobFailedType);
    /// <summary>
    /// This method is called when a business object holder processing is done successfully.
    /// </summary>
    /// <param name="boHolder">The business object holder that is processed.</param>
    void BusinessObjectHolderProcessed(BusinessObjectHolder boHolder);
    /// <summary>
    /// This method is called when a list of business object holders processing is done successfully.
    /// </summary>
    /// <param name="boHolders">The list of business object holders that are processed.</param>
    void BusinessObjectHolderProcessed(IEnumerable<BusinessObjectHolder> boHolders);

    void RetryFailedJob(Guid boId);
    
    
    /// <summary>
    /// Set the group is processed (or failed rollback).
    /// </summary>
    /// <param name="groupId">The group id to complete.</param>
    BusinessObjectGroupHolder GroupPackageProcessed(Guid groupId, bool succeeded);

    /// <summary>
    /// Set the group is received by others.
    /// </summary>
    /// <param name="group">The group that was received.</param>
    /// <param name="fromDestination">The origin destination of the group.</param>
    /// <param name="toDestination">The target destination of the group.</param>
    BusinessObjectGroupHolder GroupPackageReceived(BusinessObjectGroup group, Destination fromDestination, Destination toDestination);
}

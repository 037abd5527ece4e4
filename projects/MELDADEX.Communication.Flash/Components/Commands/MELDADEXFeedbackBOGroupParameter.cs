/*
 * Builds the parameter of the "UpdateBOGroupStatus" business command, which reports a
 * business-object group's progress back to the service that started the group. Three fluent Assign
 * overloads fill it from a single object holder, from a group holder or from an exception, and
 * each returns the same instance so calls can be chained. Both holder overloads parse the holder's
 * feedback path into the destination, service id and module name that address the reply.
 */
using MELDADEX.Communication.Core;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components.BaseClasses;
using MELDADEX.Communication.Flash.Components.Services.Proxies;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Communication.Flash.Extensions;
using MELDADEX.Communication.Flash.Models.VaultEntries;
using System;
using MELDADEX.Communication.Flash.Models.DTOPackages;

namespace MELDADEX.Communication.Flash.Components.Commands;

/// <summary>
/// Declares no members of its own.
/// </summary>
public class MELDADEXFeedbackBOGroupCommandInitArgument : MELDADEXFlashCommandProcessorInitArgument
{
}


public class MELDADEXFeedbackBOGroupParameter : BusinessCommandParameter
{
    public const string CommandName = "UpdateBOGroupStatus";


    public Guid PackageId { get; set; }

    public Destination ToDestination { get; set; }

    public Guid ToService { get; set; }


    public string ModuleName { get; set; }

    public string GroupName { get; set; }

    /// <summary>
    /// Built on each read; a null GroupName yields just "Feedback for ".
    /// </summary>
    public override string Description => "Feedback for " + GroupName;

    public bool HasFailed { get; set; }

    public string? Exception { get; set; }

    public int TotalFailed { get; set; }

    public int Total { get; set; }

    public int TotalProcessed { get; set; }

    public string PackageName { get; set; }

    public string? Data { get; set; }

    /// <summary>
    /// Does nothing unless the holder belongs to a group. PackageId takes the group id, not the
    /// object's own id, and HasFailed is reset while TotalFailed, TotalProcessed, Exception and
    /// Data keep their earlier values.
    /// </summary>
    public MELDADEXFeedbackBOGroupParameter Assign(BusinessObjectHolder boHolder)
    {
        if (boHolder.HasGroup())
        {
            (Destination fromDestination, Guid fromService, string moduleName) = BusinessObjectGroup.ParseFeedbackPath(boHolder.GroupFeedbackPath);
            ToDestination = fromDestination;
            ToService = fromService;
            ModuleName = moduleName;
            PackageName = boHolder.PackageName;
            GroupName = boHolder.GroupName;
            HasFailed = false;
            PackageId = boHolder.GroupId;
            Total = boHolder.TotalGroupPackage;

        }
        return this;
    }

    /// <summary>
    /// Copies the group's counters and Data, but leaves PackageName as it was.
    /// </summary>
    public MELDADEXFeedbackBOGroupParameter Assign(BusinessObjectGroupHolder groupHolder)
    {
        HasFailed = groupHolder.HasFailed;
        TotalFailed = groupHolder.TotalFailedPackages;
        PackageId = groupHolder.Id;
        GroupName = groupHolder.GroupName;
        Total = groupHolder.TotalGroupPackages;
        TotalProcessed = groupHolder.TotalProcessedPackages;
        Data = groupHolder.Data;
        (Destination fromDestination, Guid fromService, string moduleName) = BusinessObjectGroup.ParseFeedbackPath(groupHolder.FeedbackPath);
        ToDestination = fromDestination;
        ToService = fromService;
        ModuleName = moduleName;
        return this;
    }

    /// <summary>
    /// Touches only the failure fields, so addressing must come from an earlier Assign, e.g.
    /// Assign(groupHolder).Assign(ex). ToString keeps the exception type, message and stack trace.
    /// </summary>
    public MELDADEXFeedbackBOGroupParameter Assign(Exception ex)
    {
        HasFailed = true;
        Exception = ex.ToString();
        return this;
    }
}

/*
 * Writes transfer-progress events from a source destination to a target destination. The
 * WriteBoEvent overloads log single packages and business objects and stay silent for anything
 * belonging to a group. Grouped items are reported through WriteBoGroupEvent, either by group name
 * or as a percentage of processed packages. Every public method ends in the private WriteEvent,
 * which picks the message wording from the status.
 */
using System;
using System.Linq;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using MELDADEX.Communication.Flash.Models.VaultEntries;
using MELDADEX.Framework.Extensions;
using MELDADEX.Framework.Logger;

namespace MELDADEX.Communication.Flash.Extensions;

public static class MELDADEXFlashLoggerExtensions
{
	/// <summary>
	/// Delegates using the package's own from and to destinations. The group check is repeated in
	/// the target overload, so calling either one skips grouped packages.
	/// </summary>
	public static void WriteBoEvent(this IRMHLogger logger, MELDADEXFlashEventStatus status, RMHDTOReceiveNewBOPackage package)
	{
		if (package.Group != null)
		{
			return;
		}
		logger.WriteBoEvent(package.FromDestination, package.ToDestination, status, package);
	}

	public static void WriteBoEvent(this IRMHLogger logger, Destination from, Destination to, MELDADEXFlashEventStatus status, RMHDTOReceiveNewBOPackage package)
	{
		if (package.Group != null)
		{
			return;
		}
		logger.WriteEvent(from, to, status, package.PackageName);
	}

	public static void WriteBoEvent(this IRMHLogger logger, MELDADEXFlashEventStatus status, BusinessObject businessObject)
	{
		if (businessObject.Group != null)
		{
			return;
		}

		// The source is built from OriginalSource through the constructor, while the target is
		// parsed from the Destination string with FromString.
		logger.WriteEvent(new Destination(businessObject.OriginalSource), Destination.FromString(businessObject.Destination), status, businessObject.Name);
	}

	public static void WriteBoEvent(this IRMHLogger logger, MELDADEXFlashEventStatus status, BusinessObjectHolder businessObject)
	{
		if (businessObject.HasGroup())
		{
			return;
		}

		logger.WriteEvent(new Destination(businessObject.Source), Destination.FromString(businessObject.Destination), status, businessObject.PackageName);
	}

	/// <summary>
	/// Unlike the other WriteBoEvent overloads, this one logs even for grouped holders. Through
	/// WriteEvent's default branch, 3 retries of "Orders" become "Retrying Jobs Process Jobs Orders
	/// failed 3 times. Waiting for retry again."
	/// </summary>
	public static void WriteBoEvent_RetryFailed(this IRMHLogger logger, BusinessObjectHolder businessObject, int retryCount)
	{
		var msg = $"Process Jobs {businessObject.PackageName} failed {retryCount} times. Waiting for retry again.";
		logger.WriteEvent(new Destination(businessObject.Source), Destination.FromString(businessObject.Destination), MELDADEXFlashEventStatus.Retrying, msg);
	}


	/// <summary>
	/// Logs only objects that belong to a group, which is the counterpart of WriteBoEvent skipping
	/// them.
	/// </summary>
	public static void WriteBoGroupEvent(this IRMHLogger logger, MELDADEXFlashEventStatus status, BusinessObject businessObject)
	{
		if (businessObject.Group != null)
		{
			logger.WriteBoGroupEvent(status, new Destination(businessObject.OriginalSource), Destination.FromString(businessObject.Destination), businessObject.Group);
		}
	}

	public static void WriteBoGroupEvent(this IRMHLogger logger, MELDADEXFlashEventStatus status, Destination toDestination, BusinessObjectGroupHolder groupHolder)
	{
		// The percentage is processed / (total / 100). For example, 30 of 120 gives 30 / 1.2 = 25,
		// logged as "Name (25% of 120 processed, 2 failed)". Math.Round rounds midpoints to even,
		// so 12.5 becomes 12.
		logger.WriteEvent(groupHolder.FromDestination, toDestination, status, $"{groupHolder.GroupName} ({Math.Round(groupHolder.TotalProcessedPackages / (groupHolder.TotalGroupPackages / 100d))}% of {groupHolder.TotalGroupPackages} processed, {groupHolder.TotalFailedPackages} failed)");
	}

	public static void WriteBoGroupEvent(this IRMHLogger logger, MELDADEXFlashEventStatus status, Destination fromDestination, Destination toDestination, BusinessObjectGroup group)
	{
		logger.WriteEvent(fromDestination, toDestination, status, group.Name);
	}

	public static void WriteBoGroupEvent(this IRMHLogger logger, RMHDTOFeedbackBoGroupStatusPackage package)
	{
		// A group counts as complete only when the processed count equals the total. It is then
		// logged as Processed with either a fail count or a success text. Otherwise it is logged
		// as Processing with the same percentage formula as the holder overload.
		if (package.TotalProcessed == package.Total)
		{
			if (package.HasFailed)
			{
				logger.WriteEvent(package.FromDestination, package.ToDestination, MELDADEXFlashEventStatus.Processed, $"{package.GroupName} complete. {package.TotalFailed} fails.");
				return;
			}
			logger.WriteEvent(package.FromDestination, package.ToDestination, MELDADEXFlashEventStatus.Processed, $"{package.GroupName} successfull.");
		}
		else
		{
			logger.WriteEvent(package.FromDestination, package.ToDestination, MELDADEXFlashEventStatus.Processing, $"{package.GroupName} ({Math.Round(package.TotalProcessed / (package.Total / 100d))}% of {package.Total} processed, {package.TotalFailed} failed)");
		}
	}

	private static void WriteEvent(this IRMHLogger logger, Destination fromDestination, Destination toDestination, MELDADEXFlashEventStatus status, string message)
	{
		// Failed and UploadFail get fixed wording, so Failed with "Orders" gives "Process Jobs
		// Orders Failed.". Every other status puts its name first, as in "Processed Jobs Orders".
		switch (status)
		{
			case MELDADEXFlashEventStatus.Failed:
				logger.Event(fromDestination.ToString(), toDestination.ToString(), "Process Jobs " + message + " Failed.");
				break;
			case MELDADEXFlashEventStatus.UploadFail:
				logger.Event(fromDestination.ToString(), toDestination.ToString(), "Upload Jobs " + message + " Failed.");
				break;
			default:
				logger.Event(fromDestination.ToString(), toDestination.ToString(), $"{status} Jobs {message}");
				break;
		}
	}
}

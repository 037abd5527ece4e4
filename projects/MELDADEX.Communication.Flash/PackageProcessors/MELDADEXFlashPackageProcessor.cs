/*
 * Base for package handlers that work in two phases. Received runs when a package arrives. For
 * enqueueing types it rejects the package unless the service is Ready and otherwise puts it on the
 * shared service queue. ProcessPackage runs the type-specific work later. Subclasses override
 * OnReceived for the immediate reply and OnProcessPackage for the queued work.
 */
using System.Threading.Tasks;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Components.BaseClasses;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Framework.Structural;
using MELDADEX.Framework.Structural.Models;
using MELDADEX.Framework.Enums;
using MELDADEX.Framework.Helpers;


namespace MELDADEX.Communication.Flash.PackageProcessors;

public abstract class MELDADEXFlashPackageProcessor :
	MELDADEXFlashComponent<MELDADEXFlashPackageProcessorInitArgument>, IRMHFlashPackageProcessor
{
	public abstract MELDADEXDataTransferObjectPackageType PackageType { get; }
	/// <summary>
	/// Defaults to true. A processor that answers immediately overrides it to false, so Received
	/// skips both the readiness check and the queue.
	/// </summary>
	public virtual bool ShouldEnqueuePackage { get; } = true;
	
	/// <summary>
	/// These read through InitArgument, which is set when the processor is initialized with the
	/// shared init argument.
	/// </summary>
	public IRMHFlashService Service => InitArgument.Service;
	public IRMHFlashContext FlashContext => InitArgument.FlashContext;
	public MELDADEXFlashServiceContext ServiceContext => InitArgument.ServiceContext;

	
	public Task<IRMHServiceResult> Received(IRMHDataTransferObject package)
	{
		if (ShouldEnqueuePackage)
		{
			if (ServiceContext.State != MELDADEXFlashServiceState.Ready)
				return Task.FromResult(
					ServiceResults.InternalServerError(package, $"Service is not ready."));
		
			// The package is queued before OnReceived runs, so a subclass reply is produced after
			// the enqueue.
			ServiceContext.PackageQueue.Enqueue(package);
		}

		return OnReceived(package);
	}
	
	public void ProcessPackage(IRMHDataTransferObject package)
	{
		OnProcessPackage(package);
	}
	
	protected virtual Task<IRMHServiceResult> OnReceived(IRMHDataTransferObject package)
	{
		// The default reply is an Ok that does not carry the package.
		return Task.FromResult(ServiceResults.Ok());
	}
	
	protected virtual void OnProcessPackage(IRMHDataTransferObject package)
	{
	}
}

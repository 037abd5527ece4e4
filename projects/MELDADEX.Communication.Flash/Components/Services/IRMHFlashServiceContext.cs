/*
 * Holds the shared state of a service: a settable State with its description, a ConcurrentQueue of
 * data transfer objects and the proxies keyed by Guid.
 */
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Framework.Structural;
using MELDADEX.Framework.Structural.Models;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace MELDADEX.Communication.Flash.Components.Services
{
	public interface IRMHFlashServiceContext : IRMHFlashComponent<MELDADEXFlashServiceContextInitArgument>
	{
		MELDADEXFlashServiceState State { get; set; }
		string StateDescription { get; set; }

		ConcurrentQueue<IRMHDataTransferObject> PackageQueue { get; }
		/// <summary>
		/// Unlike PackageQueue, this is a plain Dictionary and gives no thread safety of its own.
		/// </summary>
		Dictionary<System.Guid, IRMHFlashServiceProxy> Proxies { get; }
	}
}

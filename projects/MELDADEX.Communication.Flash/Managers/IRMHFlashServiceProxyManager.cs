/*
 * Manager contract for flash service proxies keyed by Guid, set up with a
 * MELDADEXFlashServiceProxyManagerInitArgument.
 */
using System;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Framework.Structural;

namespace MELDADEX.Communication.Flash.Managers
{
	public interface IRMHFlashServiceProxyManager : IRMHManager<Guid, IRMHFlashServiceProxy, MELDADEXFlashServiceProxyManagerInitArgument>
	{
	}
}

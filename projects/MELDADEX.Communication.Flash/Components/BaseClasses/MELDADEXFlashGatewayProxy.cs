/*
 * Defines an empty abstract gateway proxy that fixes the service proxy base's init argument to the
 * gateway proxy argument type.
 */
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using MELDADEX.Framework.Diagnostics;
using MELDADEX.Framework.Generic;
using MELDADEX.Framework.Service.RPC;

namespace MELDADEX.Communication.Flash.Components.BaseClasses
{
	/// <summary>
	/// T is limited to gateway configuration types, so subclasses only supply a concrete gateway
	/// config.
	/// </summary>
	public abstract class MELDADEXFlashGatewayProxy<T> : MELDADEXFlashServiceProxy<T, MELDADEXFlashGatewayProxyInitArgument>, IRMHFlashGatewayProxy<T>
		where T : MELDADEXFlashGatewayConfig
	{
	}
}

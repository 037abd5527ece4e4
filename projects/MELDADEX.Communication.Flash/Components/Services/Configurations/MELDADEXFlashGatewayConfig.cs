/*
 * Shared base for input and output gateway configurations; it leaves ServiceType at the base
 * value.
 */
using Newtonsoft.Json;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Framework.Structural.Models;

namespace MELDADEX.Communication.Flash.Components.Services.Configurations;

[JsonObject(MemberSerialization.OptIn)]
public class MELDADEXFlashGatewayConfig : MELDADEXFlashServiceConfig
{
}

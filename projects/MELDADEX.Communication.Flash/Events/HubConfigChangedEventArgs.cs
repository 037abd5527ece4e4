/*
 * Event data holding the hub configuration before and after a change. Either side may be null.
 */
using System;
using MELDADEX.Communication.Flash.Components.Services.Configurations;

namespace MELDADEX.Communication.Flash.Events;

public class HubConfigChangedEventArgs : EventArgs
{
	public MELDADEXFlashHubConfig? OldConfig { get; set; }
	public MELDADEXFlashHubConfig? NewConfig { get; set; }
}

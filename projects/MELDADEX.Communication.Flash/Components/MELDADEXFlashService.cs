/*
 * Fixes the context and init-argument types of the generic flash service base, so a subclass
 * supplies only its configuration type.
 */
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components.BaseClasses;
using MELDADEX.Communication.Flash.Components.Services.Configurations;

namespace MELDADEX.Communication.Flash.Components;

public abstract class MELDADEXFlashService<TConfig> : 
	MELDADEXFlashService<TConfig, MELDADEXFlashServiceContext, MELDADEXFlashServiceInitArgument<TConfig>>
	where TConfig : MELDADEXFlashServiceConfig
{
	protected MELDADEXFlashService() : base()
	{
	}
}

using Microsoft.AspNetCore.Mvc.ViewEngines;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Communication.Flash.Components.Services.Extensions;
using System;

namespace MELDADEX.Communication.Flash.Components.BaseClasses
{
	/// <summary>
	/// Abstract class for developing Flash extensions.
	/// </summary>
	public abstract class MELDADEXFlashExtensionBase : MELDADEXFlashComponent<MELDADEXFlashExtensionInitArgument>, IRMHFlashExtension
	{
		/// <summary>
		/// Gets the name of the extension.
		/// </summary>
		public abstract string Name { get; }

		/// <summary>
		/// Gets the unique identifier for the extension.
		/// </summary>
		public abstract Guid ExtensionGuid { get; }

		/// <summary>
		/// Gets the Flash context for the extension.
		/// </summary>
		public IRMHFlashContext FlashContext => InitArgument.FlashContext;

		/// <summary>
		/// Gets the configuration for the extension.
		/// </summary>
		public MELDADEXFlashExtensionConfiguration ExtensionConfig => InitArgument.ExtensionConfig;
		/// <summary>
		/// Gets a view used for using settings in extension context.
		/// </summary>
		public virtual IView SettingView { get; }
	}
}

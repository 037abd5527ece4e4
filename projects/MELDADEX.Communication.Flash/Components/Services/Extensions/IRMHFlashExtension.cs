/*
 * Base contract inherited by each extension interface shown here. It exposes a name, a Guid
 * identity, the flash context, the extension configuration and a settings view, and is initialised
 * with MELDADEXFlashExtensionInitArgument.
 */
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Framework.Structural;
using Microsoft.AspNetCore.Mvc.ViewEngines;
using System;

namespace MELDADEX.Communication.Flash.Components.Services.Extensions
{
	public interface IRMHFlashExtension : IRMHFlashComponent<MELDADEXFlashExtensionInitArgument>
	{
		string Name { get; }
		Guid ExtensionGuid { get; }

		IRMHFlashContext FlashContext { get; }
		MELDADEXFlashExtensionConfiguration ExtensionConfig { get; }
		/// <summary>
		/// This IView comes from ASP.NET Core MVC view engines, unlike the assistant extension's
		/// GetView, which returns the framework's MVVM IView.
		/// </summary>
		IView SettingView { get; }
	}
}

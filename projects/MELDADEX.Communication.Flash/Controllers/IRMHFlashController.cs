/*
 * Sets the controller contract. It exposes config and path properties, the proxy, vault and SQL
 * data managers, and async install, uninstall, reinstall, run and stop operations. Verify is the
 * only operation that yields a result, a bool.
 */
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Managers;
using MELDADEX.Framework.Structural;
using MELDADEX.Framework.Structural.Data;
using System.Threading.Tasks;

namespace MELDADEX.Communication.Flash.Controllers
{
	public interface IRMHFlashController : Components.IRMHFlashComponent<MELDADEXFlashControllerInitArgument>
	{
		string ConfigFile { get; }

		IRMHFlashConfigManager ConfigManager { get; }

		/// <summary>
		/// BinPath is the only settable property here; every other property is read-only.
		/// </summary>
		string BinPath { get; set; }

		string SslCertFolder { get; }

		IRMHFlashServiceProxyManager ProxyManager { get; }
		IRMHFlashVaultManager VaultManager { get; }
		IRMHDataManager SqlDataManager { get; }
		Task Install();

		Task Uninstall();

		Task Reinstall();

		Task<bool> Verify();

		Task Run();

		Task Stop();
	}
}

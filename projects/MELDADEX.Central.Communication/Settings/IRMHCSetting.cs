/*
 * Setting interface extending the shared additional setting with a read-write debug-mode flag.
 */
using MELDADEX.Communication.Flash.Components;

namespace MELDADEX.Central.Communication.Settings;

public interface IRMHCSetting: IRMHFlashAdditionalSetting
{
	bool IsDebugMode { get; set; }
}

namespace MELDADEX.Communication.Flash.Components;

/// <summary>
/// Marker for the additional settings a hub config carries.
/// </summary>
public interface IRMHFlashAdditionalSetting
{
}

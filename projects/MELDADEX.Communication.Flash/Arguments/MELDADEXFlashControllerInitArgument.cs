/*
 * Collects the folders, config file and service identity that a Flash controller starts from.
 */
using System;
using MELDADEX.Communication.Flash.Enums;

namespace MELDADEX.Communication.Flash.Arguments;

public class MELDADEXFlashControllerInitArgument : MELDADEXFlashComponentInitArgument
{
    public string SslCertFolder { get; set; }
    public string ConfigFile { get; set; }
    public MELDADEXFlashServiceType ServiceType { get; set; }
    /// <summary>
    /// Defaults to true, so a controller counts as server side unless the caller sets this to
    /// false.
    /// </summary>
    public bool IsServerSide { get; set; } = true;
    public Guid ServiceId { get; set; }
    public string LogFolder { get; set; }
    public string VaultFolder { get; set; }
    public string ServiceName { get; set; }
}

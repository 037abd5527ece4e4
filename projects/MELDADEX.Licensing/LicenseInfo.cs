/*
 * What the licence adapter reports about the local licence.
 */
using System;

namespace MELDADEX.Licensing
{
    public class LicenseInfo
    {
        public string Mode { get; set; }
        public DateTime? ExpiryDate { get; set; }
        public string Details { get; set; }
        public string HardwareId { get; set; }
        public string InstanceName { get; set; }
    }
}

// Stand-in for the LicenseSpring licence-server SDK's Configuration / ExtendedOptions: holds the
// settings the callers set and computes the device's hardware ID, host name and local IP.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace LicenseSpring
{
    public enum DeviceIDAlgorithm
    {
        Gen1,
        SHA256
    }

    public class ExtendedOptions
    {
        public string LicenseFilePath { get; set; }
        public string HardwareID { get; set; }
        public bool CollectNetworkInfo { get; set; }
        public DeviceIDAlgorithm DeviceIdAlgorithm { get; set; }
        public bool EnableLogging { get; set; }
        public uint GracePeriod { get; set; }
    }

    public class Configuration
    {
        public Configuration(string apiKey, string sharedKey, string productCode, string appName, string appVersion, ExtendedOptions extendedOptions = null)
        {
            ApiKey = apiKey;
            SharedKey = sharedKey;
            ProductCode = productCode;
            AppName = appName;
            AppVersion = appVersion;
            ExtendedOptions = extendedOptions ?? new ExtendedOptions();
        }

        public string ApiKey { get; }
        public string SharedKey { get; }
        public string ProductCode { get; }
        public string AppName { get; }
        public string AppVersion { get; }
        public ExtendedOptions ExtendedOptions { get; }

        /// <summary>The ID set in ExtendedOptions, or one derived from this machine when none is set.</summary>
        public string HardwareID => string.IsNullOrEmpty(ExtendedOptions.HardwareID) ? MachineHardwareId() : ExtendedOptions.HardwareID;

        public string Hostname => ExtendedOptions.CollectNetworkInfo ? Dns.GetHostName() : null;

        public string LocalIp => ExtendedOptions.CollectNetworkInfo
            ? Dns.GetHostAddresses(Dns.GetHostName()).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a))?.ToString()
            : null;

        private string MachineHardwareId()
        {
            string machineId = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : string.Empty;
            byte[] bytes = Encoding.UTF8.GetBytes(Environment.MachineName + "|" + machineId);
            byte[] hash = ExtendedOptions.DeviceIdAlgorithm == DeviceIDAlgorithm.SHA256 ? SHA256.HashData(bytes) : MD5.HashData(bytes);
            return Convert.ToHexString(hash);
        }
    }
}

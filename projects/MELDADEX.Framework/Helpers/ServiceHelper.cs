/*
 * Manages Windows services from managed code. The start type is changed through advapi32 handles.
 * Starting, stopping and restarting go through ServiceController, found by exact service name.
 * Creating and deleting run sc.exe and then check the service list for the result. Arbitrary cmd
 * commands can also be run, and process-wide ServicePointManager TLS settings can be applied.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using MELDADEX.Framework.Enums;

namespace MELDADEX.Framework.Helpers
{
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public static class ServiceHelper
    {
        /// <summary>
        /// Passed to ChangeServiceConfig for each numeric setting that must stay as it is, so only
        /// the start type changes.
        /// </summary>
        private const UInt32 SERVICE_NO_CHANGE = 0xffffffff;
        private const UInt32 SERVICE_QUERY_CONFIG = 0x00000001;
        /// <summary>
        /// The only right asked of OpenService in ChangeStartMode, which is enough for
        /// ChangeServiceConfig.
        /// </summary>
        private const UInt32 SERVICE_CHANGE_CONFIG = 0x00000002;

        /// <summary>
        /// 提供至 OpenSCManager (Windows) 的存取權限類型，此處為完全存取權限
        /// </summary>
        private const UInt32 SC_MANAGER_ALL_ACCESS = 0x000F003F;

        /// <summary>
        /// Null strings and pointers given here leave the matching service settings unchanged.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool ChangeServiceConfig(IntPtr hService, UInt32 nServiceType, UInt32 nStartType,
            UInt32 nErrorControl, string lpBinaryPathName, string lpLoadOrderGroup, IntPtr lpdwTagId,
            [In] char[] lpDependencies, string lpServiceStartName, string lpPassword, string lpDisplayName);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern IntPtr OpenService(IntPtr hSCManager, string lpServiceName, UInt32 dwDesiredAccess);

        [DllImport("advapi32.dll", EntryPoint = "OpenSCManagerW", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr OpenSCManager(string machineName, string databaseName, UInt32 dwAccess);

        [DllImport("advapi32.dll")]
        public static extern int CloseServiceHandle(IntPtr hSCObject);

        /// <summary>
        /// The enum value is cast straight to the Win32 start type, so its numbers must match those
        /// codes. Each path that has opened a handle closes it before returning or throwing.
        /// </summary>
        public static void ChangeStartMode(string serviceName, MELDADEXServiceStartMode mode)
        {
            var scManagerHandle = OpenSCManager(null, null, SC_MANAGER_ALL_ACCESS);
            if (scManagerHandle == IntPtr.Zero)
                throw new ExternalException("Open Service Manager Error");

            var serviceHandle = OpenService(
                scManagerHandle,
                serviceName,
                SERVICE_CHANGE_CONFIG);

            if (serviceHandle == IntPtr.Zero)
            {
                CloseServiceHandle(scManagerHandle);
                throw new ExternalException("Open Service Error");
            }

            var result = ChangeServiceConfig(
                serviceHandle,
                SERVICE_NO_CHANGE,
                (uint)mode,
                SERVICE_NO_CHANGE,
                null,
                null,
                IntPtr.Zero,
                null,
                null,
                null,
                null);

            if (result == false)
            {
                // The last Win32 error is read before CloseServiceHandle runs, since those calls
                // could overwrite it.
                var nativeError = new Win32Exception(Marshal.GetLastWin32Error());
                var error = "Could not change service start type: "
                            + nativeError.Message;

                CloseServiceHandle(serviceHandle);
                CloseServiceHandle(scManagerHandle);
                throw new ExternalException(error);
            }

            CloseServiceHandle(serviceHandle);
            CloseServiceHandle(scManagerHandle);
        }
        public static void StartService(string serviceName)
        {
            if (string.IsNullOrEmpty(serviceName))
            {
                return;
            }

            // SingleOrDefault gives null when no service has this exact name, and then nothing
            // happens.
            var sc = ServiceController.GetServices()
                .SingleOrDefault(s => s.ServiceName == serviceName);

            if (sc is not null && sc.Status == ServiceControllerStatus.Stopped)
            {
                // Only a service found Stopped is started. An InvalidOperationException from Start
                // or the wait is caught and dropped, so the call returns without an error.
                try
                {
                    sc.Start();
                    // No timeout is given, so this waits until the service reports Running.
                    sc.WaitForStatus(ServiceControllerStatus.Running);
                }
                catch (InvalidOperationException)
                {

                }

            }
        }

        public static void WaitForStatus(string serviceName, ServiceControllerStatus status)
        {
            // With no matching service, sc is null and the call returns at once.
            var sc = ServiceController.GetServices()
                .SingleOrDefault(s => s.ServiceName == serviceName);

            sc?.WaitForStatus(status);
        }

        public static void StopService(string serviceName, double timeoutSeconds = 30)
        {
            if (string.IsNullOrEmpty(serviceName))
            {
                return;
            }

            var sc = ServiceController.GetServices()
                .SingleOrDefault(s => s.ServiceName == serviceName);
            if (sc is not null)
            {
                try
                {
                    // A service already Stopped or StopPending gets no Stop call and no wait. A
                    // StopPending service may therefore still be stopping when this returns.
                    if (!sc.Status.Equals(ServiceControllerStatus.Stopped))
                    {
                        if (!sc.Status.Equals(ServiceControllerStatus.StopPending))
                        {
                            // For example, the default 30 gives a 30-second limit. When it runs
                            // out, WaitForStatus throws System.ServiceProcess.TimeoutException,
                            // which the catch below does not handle.
                            var timeout = TimeSpan.FromSeconds(timeoutSeconds);

                            sc.Stop();
                            sc.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                        }
                    }
                    sc.Refresh();
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

        public static void RestartService(string serviceName)
        {
            if (string.IsNullOrEmpty(serviceName))
            {
                return;
            }

            var sc = ServiceController.GetServices()
                .SingleOrDefault(s => s.ServiceName == serviceName);
            if (sc is not null)
            {
                if (!sc.Status.Equals(ServiceControllerStatus.Stopped))
                {
                    if (!sc.Status.Equals(ServiceControllerStatus.StopPending))
                    {
                        sc.Stop();
                        sc.WaitForStatus(ServiceControllerStatus.Stopped);
                    }
                }

                // Start runs only when Status reads Stopped at this point, so a service left
                // StopPending above is not started.
                if (sc.Status == ServiceControllerStatus.Stopped)
                {
                    sc.Start();
                    sc.WaitForStatus(ServiceControllerStatus.Running);
                }

                sc.Refresh();
            }
        }


        /// <summary>
        /// The service is stopped first, with a 3-second default limit. Success is judged by the
        /// service no longer being listed. With a null or empty name, the stop is skipped and the
        /// result compares against that name.
        /// </summary>
        public static bool DeleteService(string serviceName, double timeoutSeconds = 3)
        {
            StopService(serviceName, timeoutSeconds);

            ExecuteServiceControl("delete", serviceName ?? string.Empty);

            return ServiceController.GetServices().All(s => s.ServiceName != serviceName);
        }

        public static void ExecuteCommand(string command, string parameter)
        {
            // Command and parameter are joined with a single space.
            ExecuteCommand(command + ' ' + parameter);
        }

        public static void ExecuteCommand(string command)
        {
            using Process process = new();
            // The command runs through cmd /c. The FileName set below replaces "cmd" with the full
            // path.
            ProcessStartInfo startInfo = new("cmd", "/c " + command);

            startInfo.RedirectStandardOutput = true;
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.FileName = @"C:\Windows\system32\cmd.exe";
            startInfo.Verb = "runas";
            process.StartInfo = startInfo;
            process.Start();
            // Reading to the end blocks until cmd closes its output; the text is discarded.
            process.StandardOutput.ReadToEnd(); // Read to last
        }

        private static void ExecuteServiceControl(params string[] arguments)
        {
            // sc.exe is taken from the system directory. Each entry goes in ArgumentList, so it
            // reaches sc.exe as one argument even if it has spaces.
            ProcessStartInfo startInfo = new(Path.Combine(Environment.SystemDirectory, "sc.exe"));
            foreach (var argument in arguments)
            {
                startInfo.ArgumentList.Add(argument);
            }
            startInfo.RedirectStandardOutput = true;
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            using Process process = new() { StartInfo = startInfo };
            process.Start();
            process.StandardOutput.ReadToEnd(); // Read to last
        }

        public static bool Verify(string serviceName)
        {
            if (string.IsNullOrEmpty(serviceName))
            {
                // An empty or null name counts as verified.
                return true;
            }
            return ServiceController.GetServices().Any(s => s.ServiceName == serviceName);
        }
        public static bool InstallService(string serviceName, string executePath, bool autoStart, string parameter)
        {
            if (string.IsNullOrEmpty(serviceName))
            {
                return false;
            }
            // For example, executePath C:\App\s.exe and parameter -x give binPath="C:\App\s.exe"
            // -x as one argument, so the path stays quoted and the parameter follows it.
            var arguments = new System.Collections.Generic.List<string>
            {
                "create",
                serviceName,
                $"binPath=\"{executePath}\" {parameter}"
            };

            if (autoStart)
            {
                // Requests a delayed automatic start; without it, sc create uses its own default
                // start type.
                arguments.Add("start=delayed-auto");
            }



            ExecuteServiceControl(arguments.ToArray());

            // The sc.exe exit code and output are not read; success means the service now appears
            // in the list.
            if (ServiceController.GetServices().Any(s => s.ServiceName == serviceName))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Changes process-wide settings that later ServicePointManager-based connections share.
        /// </summary>
        public static void ServicePointManager_Init()
        {
            ServicePointManager.ServerCertificateValidationCallback = (
                object o,
                X509Certificate? c,
                X509Chain? h,
                SslPolicyErrors s) =>
            {
                // A certificate is accepted only when the chain and name checks report no policy
                // errors.
                return s == SslPolicyErrors.None;
            };
            ServicePointManager.SecurityProtocol =
                SecurityProtocolType.Tls |
                SecurityProtocolType.Tls11 |
                SecurityProtocolType.Tls12;
            ServicePointManager.Expect100Continue = true;
        }
    }
}

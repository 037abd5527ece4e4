/*
 * Finds Windows services whose names start with the fixed prefix and whose registry ImagePath
 * contains a given path, then stops and deletes each one. RemoveService picks the services and
 * calls DeleteService on each, which first stops the service through StopService and then runs "sc
 * delete" through a hidden cmd.exe started by ExecuteCommand. GetImagePath reads the ImagePath
 * value under the service's key in HKEY_LOCAL_MACHINE. Failures come back as console lines and a
 * false result, not as exceptions.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Security.Principal;
using System.Linq;
using System.Runtime.Versioning;

namespace WelteVo
{
  [SupportedOSPlatform("windows")]
  public static class ServiceHelper
  {
    private const string prefix = "MELDADEX";
    /// <summary>
    /// Returns true when the path is empty or whitespace, when no service matches, or when every
    /// matching service is gone afterwards. One failed deletion makes the result false, but the
    /// loop still tries the remaining services.
    /// </summary>
    public static bool RemoveService(string imagePath)
    {
      bool isPassed = true;
      if (!string.IsNullOrWhiteSpace(imagePath))
      {
        var services = ServiceController.GetServices().Where(s => s.ServiceName.StartsWith(prefix));
        if (services != null)
        {
          foreach (var service in services)
          {
            // string.Contains is an ordinal, case-sensitive match, so a path that differs only in
            // letter case from the registered ImagePath does not select the service.
            if (service.GetImagePath().Contains(imagePath))
            {
              try
              {
                // The stop waits at most 3 seconds before sc delete runs.
                if (DeleteService(service.ServiceName, 3))
                {
                  Console.WriteLine("Remove " + service.ServiceName);
                }
                else
                {
                  Console.WriteLine("Can't remove " + service.ServiceName);
                  isPassed = false;
                }
              }
              catch
              {
                Console.WriteLine("Can't remove " + service.ServiceName);
                isPassed = false;
              }

            }
          }
        }
      }
      return isPassed;
    }

    public static void StartService(string serviceName)
    {
      if (string.IsNullOrEmpty(serviceName))
      {
        return;
      }
      var service = ServiceController.GetServices().SingleOrDefault(s => s.ServiceName == serviceName);

      if (service != null)
      {
        // Only a fully stopped service is started; a service that is pending or running is left
        // alone. The WaitForStatus overload without a timeout waits until the service reports
        // Running.
        if (service.Status == ServiceControllerStatus.Stopped)
        {
          try
          {
            service.Start();
            service.WaitForStatus(ServiceControllerStatus.Running);
          }
          catch (System.InvalidOperationException)
          {
          }
        }
      }
    }

    public static void StopService(string serviceName, double timeoutSeconds = 3)
    {
      if (string.IsNullOrEmpty(serviceName))
      {
        return;
      }

      var service = ServiceController.GetServices().SingleOrDefault(s => s.ServiceName == serviceName);

      if (service != null)
      {
        try
        {
          // A service that is already stopped or stopping gets no new Stop call.
          if (!service.Status.Equals(ServiceControllerStatus.Stopped) && !service.Status.Equals(ServiceControllerStatus.StopPending))
          {
            var timeout = TimeSpan.FromSeconds(timeoutSeconds);
            service.Stop();
            service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
          }

          service.Refresh();
        }
        catch (System.InvalidOperationException)
        {
        }
      }
    }

    public static bool DeleteService(string serviceName, double timeoutSeconds = 3)
    {
      StopService(serviceName, timeoutSeconds);
      ExecuteCommand("sc delete \"" + serviceName + "\"");
      // Success is judged only by the service no longer being listed; the output and exit code of
      // sc are not examined.
      return ServiceController.GetServices().All(s => s.ServiceName != serviceName);
    }

    public static void ExecuteCommand(string command, string parameter)
    {
      // The command and the parameter are joined with a single space.
      ExecuteCommand(command + " " + parameter);
    }

    public static void ExecuteCommand(string command)
    {
      ProcessStartInfo processInfo;
      Process process;

      processInfo = new ProcessStartInfo("cmd", "/c " + command);
      processInfo.RedirectStandardOutput = true;
      processInfo.UseShellExecute = false;
      processInfo.CreateNoWindow = true;
      processInfo.FileName = "C:\\Windows\\system32\\cmd.exe";
      processInfo.Verb = "runas";

      process = new Process();
      process.StartInfo = processInfo;

      process.Start();
      // Reading all output before WaitForExit keeps the child process from blocking on a full
      // output pipe.
      process.StandardOutput.ReadToEnd();
      process.WaitForExit();
      process.Dispose();
    }

    public static string GetImagePath(this ServiceController service)
    {
      // When the service's key exists but has no ImagePath value, the empty-string default is
      // returned.
      return Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\" + service.ServiceName, "ImagePath", string.Empty).ToString() ?? string.Empty;
    }


  }
}

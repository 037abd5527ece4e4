// Stand-in for the Windows service manager's service database, shared by the ServiceController
// stand-in and the `sc` command: each service is one JSON file in the folder named by the
// MELDADEX_SERVICES_DIR environment variable (default: "services" under the temp folder).
// Starting a service runs its command line (binPath) as a detached process whose PID is recorded;
// the service is Running while that process lives.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;

namespace System.ServiceProcess
{
    internal sealed class ServiceRecord
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string BinPath { get; set; }
        public string StartType { get; set; } = "demand";
        public int Pid { get; set; }
        public long ProcessStartTicks { get; set; }

        public static string Folder
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("MELDADEX_SERVICES_DIR");
                return string.IsNullOrWhiteSpace(dir) ? Path.Combine(Path.GetTempPath(), "services") : dir;
            }
        }

        public static string PathOf(string name) => Path.Combine(Folder, name + ".json");

        public static bool IsValidName(string name)
            => !string.IsNullOrWhiteSpace(name) && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && name != "." && name != "..";

        public static ServiceRecord Load(string name)
        {
            if (!IsValidName(name)) return null;
            try
            {
                return JsonSerializer.Deserialize<ServiceRecord>(File.ReadAllText(PathOf(name)));
            }
            catch (FileNotFoundException) { return null; }
            catch (DirectoryNotFoundException) { return null; }
        }

        public static IEnumerable<ServiceRecord> LoadAll()
        {
            if (!Directory.Exists(Folder)) return Enumerable.Empty<ServiceRecord>();
            return Directory.GetFiles(Folder, "*.json").OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Load(Path.GetFileNameWithoutExtension(f))).Where(r => r != null).ToList();
        }

        /// <summary>Writes to a temporary file and renames it, so readers never see half a record.</summary>
        public void Save()
        {
            Directory.CreateDirectory(Folder);
            string tmp = PathOf(Name) + "." + Environment.ProcessId + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(this));
            File.Move(tmp, PathOf(Name), true);
        }

        public void Delete() => File.Delete(PathOf(Name));

        /// <summary>The recorded process, or null when it has ended (or its PID now belongs to another process).</summary>
        public Process FindProcess()
        {
            if (Pid <= 0) return null;
            try
            {
                Process p = Process.GetProcessById(Pid);
                if (p.HasExited || Math.Abs(p.StartTime.Ticks - ProcessStartTicks) > TimeSpan.TicksPerSecond) return null;
                return p;
            }
            catch (Exception e) when (e is ArgumentException || e is InvalidOperationException || e is System.ComponentModel.Win32Exception)
            {
                return null;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        public bool IsRunning => FindProcess() != null;

        /// <summary>
        /// Runs BinPath (split by the Windows command-line rules) in a new session, detached from the
        /// caller, with output appended to &lt;Folder&gt;/&lt;Name&gt;.log, and records its PID.
        /// A missing "X.exe" falls back to the apphost "X"; a ".dll" is run by dotnet.
        /// </summary>
        public void Launch()
        {
            List<string> argv = SplitCommandLine(BinPath ?? string.Empty);
            if (argv.Count == 0) throw new InvalidOperationException($"Service {Name} has no binPath.");
            string exe = argv[0];
            if (!File.Exists(exe) && exe.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) && File.Exists(exe[..^4]))
            {
                exe = exe[..^4];
            }
            if (!File.Exists(exe)) throw new InvalidOperationException($"Cannot start service {Name}: the system cannot find the file {exe}.");
            argv[0] = Path.GetFullPath(exe);
            if (exe.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)) argv.Insert(0, "dotnet");

            // sh starts the service in the background under setsid and prints its PID; sh then exits,
            // so the service belongs to no caller and outlives it.
            var start = new ProcessStartInfo("/bin/sh")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(exe))
            };
            start.ArgumentList.Add("-c");
            start.ArgumentList.Add("log=$0; S=$(command -v setsid); $S \"$@\" </dev/null >>\"$log\" 2>&1 & echo $!");
            start.ArgumentList.Add(Path.Combine(Folder, Name + ".log"));
            foreach (string arg in argv) start.ArgumentList.Add(arg);

            Directory.CreateDirectory(Folder);
            using (Process sh = Process.Start(start))
            {
                string line = sh.StandardOutput.ReadToEnd().Trim();
                sh.WaitForExit();
                Pid = int.Parse(line);
            }
            try
            {
                ProcessStartTicks = Process.GetProcessById(Pid).StartTime.Ticks;
            }
            catch (ArgumentException)
            {
                ProcessStartTicks = 0; // ended already: the service reads as Stopped
            }
            Save();
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int kill(int pid, int sig);

        /// <summary>Asks the service's process group to end (SIGTERM); after 10 s kills the process tree.</summary>
        public void Terminate()
        {
            Process p = FindProcess();
            if (p != null)
            {
                if (kill(-p.Id, 15) != 0) kill(p.Id, 15);
                if (!p.WaitForExit(10000)) p.Kill(true);
                p.WaitForExit(5000);
            }
            Pid = 0;
            ProcessStartTicks = 0;
            Save();
        }

        /// <summary>Splits a command line by the rules Windows programs use (quotes, backslash-quote).</summary>
        public static List<string> SplitCommandLine(string commandLine)
        {
            var args = new List<string>();
            var current = new StringBuilder();
            bool inQuotes = false, hasArg = false;
            for (int i = 0; i < commandLine.Length; i++)
            {
                char c = commandLine[i];
                if (c == '\\')
                {
                    int n = 0;
                    while (i < commandLine.Length && commandLine[i] == '\\') { n++; i++; }
                    if (i < commandLine.Length && commandLine[i] == '"')
                    {
                        current.Append('\\', n / 2);
                        if (n % 2 == 1) current.Append('"'); else inQuotes = !inQuotes;
                    }
                    else
                    {
                        current.Append('\\', n);
                        i--;
                    }
                    hasArg = true;
                }
                else if (c == '"')
                {
                    inQuotes = !inQuotes;
                    hasArg = true;
                }
                else if (char.IsWhiteSpace(c) && !inQuotes)
                {
                    if (hasArg) args.Add(current.ToString());
                    current.Clear();
                    hasArg = false;
                }
                else
                {
                    current.Append(c);
                    hasArg = true;
                }
            }
            if (hasArg) args.Add(current.ToString());
            return args;
        }
    }
}

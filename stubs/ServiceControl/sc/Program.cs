// Stand-in for the Windows `sc.exe` service-control command, with the verbs the code base sends:
//   sc create <name> binPath= <command line> [start= auto|demand|delayed-auto] [DisplayName= <text>]
//   sc delete <name>
// ("binPath=<value>" as one argument is accepted too.) It edits the same service records as the
// ServiceController stand-in.
using System;
using System.Collections.Generic;

namespace System.ServiceProcess
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Unlike sc.exe, no \\server argument may come before the verb: the first argument is
            // always taken as the verb and the second as the service name.
            if (args.Length < 2 || !ServiceRecord.IsValidName(args[1])) return Usage();
            string verb = args[0].ToLowerInvariant();
            string name = args[1];

            if (verb == "create")
            {
                Dictionary<string, string> options = ParseOptions(args);
                if (options == null || !options.TryGetValue("binpath", out string binPath) || string.IsNullOrWhiteSpace(binPath)) return Usage();
                if (ServiceRecord.Load(name) != null) return Fail("CreateService", 1073, "The specified service already exists.");
                var record = new ServiceRecord
                {
                    Name = name,
                    BinPath = binPath,
                    DisplayName = options.TryGetValue("displayname", out string displayName) ? displayName : name,
                    StartType = options.TryGetValue("start", out string start) ? start : "demand"
                };
                record.Save();
                Console.WriteLine("[SC] CreateService SUCCESS");
                return 0;
            }

            if (verb == "delete" && args.Length == 2)
            {
                ServiceRecord record = ServiceRecord.Load(name);
                if (record == null) return Fail("OpenService", 1060, "The specified service does not exist as an installed service.");
                record.Delete();
                Console.WriteLine("[SC] DeleteService SUCCESS");
                return 0;
            }

            return Usage();
        }

        /// <summary>Reads "key= value" pairs (or "key=value") after the service name; null on a malformed list.</summary>
        private static Dictionary<string, string> ParseOptions(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (int i = 2; i < args.Length; i++)
            {
                int eq = args[i].IndexOf('=');
                if (eq <= 0) return null;
                string key = args[i].Substring(0, eq).ToLowerInvariant();
                string value = args[i].Substring(eq + 1);
                if (value.Length == 0)
                {
                    if (++i >= args.Length) return null;
                    value = args[i];
                }
                // Any key other than these three makes the whole list malformed, whereas sc.exe
                // also accepts keys such as type=, obj= and depend=.
                if (key != "binpath" && key != "start" && key != "displayname") return null;
                options[key] = value;
            }
            return options;
        }

        private static int Fail(string call, int code, string message)
        {
            Console.WriteLine($"[SC] {call} FAILED {code}:");
            Console.WriteLine();
            Console.WriteLine(message);
            return 1;
        }

        private static int Usage()
        {
            Console.WriteLine("Usage: sc create <name> binPath= <command line> [start= auto|demand|delayed-auto] [DisplayName= <text>]");
            Console.WriteLine("       sc delete <name>");
            Console.WriteLine("Service records are kept in " + ServiceRecord.Folder + " (MELDADEX_SERVICES_DIR).");
            return 1;
        }
    }
}

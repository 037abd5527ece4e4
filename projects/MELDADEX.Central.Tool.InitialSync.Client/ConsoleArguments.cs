/*
 * Command-line options bound by CommandLineParser: -c names the store hub's config file, as the
 * assistant passes it.
 */
namespace MELDADEX.Central.Tool.InitialSync.Client
{
    public class ConsoleArguments
    {
        [CommandLine.Option('c', "config", Required = true, HelpText = "The store hub's configuration file.")]
        public string ConfigPath { get; set; }
    }
}

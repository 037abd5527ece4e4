using CommandLine;

namespace MELDADEX.Central.Communication.Assistant.Models
{
    public class ConsoleArguments
    {
        /// <summary>
        /// Gets or sets a value indicating whether to auto start.
        /// Indicates the application to run in silent mode.
        /// </summary>
        /// <value>
        /// <c>true</c> if [nowait] [silent]; otherwise, <c>false</c>.
        /// </value>
        [Option('n', "nowait", Default = false, Required = false, HelpText = "Run the wizard silently.")]
        public bool Nowait { get; set; }

        [Option('c', "client", Default = null, Required = false, HelpText = "The client name.")]
        public string ClientName { get; set; }
    }  
}

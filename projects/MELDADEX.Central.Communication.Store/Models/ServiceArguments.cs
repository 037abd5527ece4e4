/*
 * Holds the command-line arguments parsed by the CommandLine library: a positional service type
 * and a positional service ID, plus a required -c/--config file path.
 */
using System;
using CommandLine;
namespace MELDADEX.Central.Communication.Models
{
    public class ServiceArguments
    {
        [Value(0, Required = true, HelpText = "The type of service.")]
        public int ServiceType { get; set; }

        /// <summary>
        /// The second positional argument must be text that parses as a Guid, or the parse fails.
        /// </summary>
        [Value(1, Required = true, HelpText = "The ID of service.")]
        public Guid ServiceID { get; set; }

        [Option('c', "config", Required = true, HelpText = "The optional configuration file path.")]
        public string ConfigPath { get; set; }
    }
}

/*
 * Holds a command name together with its parameter text.
 */
namespace MELDADEX.Communication.Core.Models
{
    public class BusinessCommand
    {
        public string CommandName { get; set; }
        public string CommandParameter { get; set; }
    }
}

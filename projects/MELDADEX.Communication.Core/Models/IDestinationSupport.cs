/*
 * Implemented by models that carry a readable and writable Destination.
 */
namespace MELDADEX.Communication.Core.Models
{
    public interface IDestinationSupport
    {
        Destination Destination { get; set; }
    }
}

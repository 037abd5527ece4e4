/*
 * The two kinds of data root: a business object or a command.
 */
namespace MELDADEX.Communication.Core.Models
{
    public enum DataRootType
    {
        BusinessObject,
        Command
    }
}

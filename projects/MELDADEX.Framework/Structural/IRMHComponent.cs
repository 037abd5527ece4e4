/*
 * Marker contract shared by every framework component.
 */
namespace MELDADEX.Framework.Structural
{
    public interface IRMHComponent
    {
    }
}

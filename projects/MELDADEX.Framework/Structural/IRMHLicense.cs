/*
 * License component contract; activation and deactivation each return a string.
 */
namespace MELDADEX.Framework.Structural
{
    public interface IRMHLicense : IRMHComponent
    {
        string Activate(string key);
        string Deactivate();
    }
}

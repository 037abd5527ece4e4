/*
 * Lets KeyList index each item by the key the item returns.
 */
namespace MELDADEX.Framework.Generic
{
    public interface ISupportKeyList<TKey>
    {
        TKey GetKey();
    }
}

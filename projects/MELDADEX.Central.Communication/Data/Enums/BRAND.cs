/*
 * Brand values; the store hub passes BRAND.MELDADEX as the number of business objects it asks
 * central for when its service arrives.
 */
namespace MELDADEX.Central.Data.Enums
{
    public static class BRAND
    {
        public const int MELDADEX = 1;
    }
}

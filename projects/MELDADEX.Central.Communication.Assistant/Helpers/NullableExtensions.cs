/*
 * Wraps DateTime.TryParse so the result lands in a nullable DateTime: the parsed value and true on
 * success, or null and false otherwise, for example for null or empty text.
 */
using System;

namespace MELDADEX.Central.Communication.Assistant.Helpers
{
    public static class NullableExtensions
    {
        public static bool NullableValueTryParse(string text, out DateTime? valueNullable)
        {
                if (DateTime.TryParse(text, out DateTime dateTime))
                {
                    valueNullable = dateTime;
                    return true;
                }
                else
                {
                    valueNullable = null;
                    return false;
                }

        }

    }
}

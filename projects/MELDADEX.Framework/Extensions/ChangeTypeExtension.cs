using System;

namespace MELDADEX.Framework.Extensions
{
    public static class ChangeTypeExtension
    {
        /// <summary>
        /// Changes the type.
        /// </summary>
        /// <param name="value">The value.</param>
        public static T ChangeType<T>(this object value)
        {
            var t = typeof(T);

            // Check for nullable and return underlying type
            if (t.IsGenericType && t.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
            {
                if (value == null)
                {
                    return default(T);
                }

                t = Nullable.GetUnderlyingType(t);
            }

            return (T)Convert.ChangeType(value, t);
        }

        /// <summary>
        /// Changes the type.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="conversion">The conversion.</param>
        public static object ChangeType(this object value, Type conversion)
        {
            var t = conversion;

            if (t.IsGenericType && t.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
            {
                if (value == null)
                {
                    return null;
                }

                t = Nullable.GetUnderlyingType(t);
            }

            return Convert.ChangeType(value, t);
        }
    }
}

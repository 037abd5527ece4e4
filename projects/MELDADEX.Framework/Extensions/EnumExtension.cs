using System;

namespace MELDADEX.Framework.Extensions
{
    public static class EnumExtension
    {

        /// <summary>
        /// Get T generic Attribute value
        /// </summary>
        /// <typeparam name="T">Enum Type</typeparam>
        /// <typeparam name="TAttribute">Attribute Type </typeparam>
        /// <param name="enumValue">The enum value.</param>
        /// <returns>Attribute of type <typeparamref name="TAttribute"/></returns>
        public static TAttribute GetAttribute<T, TAttribute>(this T enumValue)
            where T : struct
            where TAttribute : Attribute
        {
            var type = enumValue.GetType();

            if (!type.IsEnum)
                throw new ArgumentException("EnumerationValue must be of Enum type", "enumerationValue");

            //Tries to find an attribute of the requested type
            //on the enum member
            var memberInfo = type.GetMember(enumValue.ToString());

            if (memberInfo?.Length > 0)
            {
                var attributes = memberInfo[0].GetCustomAttributes(typeof(TAttribute), false);

                if (attributes != null && attributes.Length > 0)
                    return (TAttribute)attributes[0];
            }

            return default(TAttribute);
        }
    }
}

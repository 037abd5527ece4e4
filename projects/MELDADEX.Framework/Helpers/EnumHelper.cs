/*
 * Converts between enum values and their integer indexes, and reads an enum member's Description.
 * Enum types are found by name, either among an assembly's exported types or through Type.GetType.
 * Found types are cached in one static dictionary that both lookups share.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace MELDADEX.Framework.Helpers
{
    public static class EnumHelper
    {
        #region Fields

        private static Dictionary<string, Type> enumTypes = new Dictionary<string, Type>();

        #endregion Fields

        #region Methods

        public static object GetEnumByIndex(string enumName, int enumIndex, Assembly assembly)
        {
            Type type = null;
            if (enumTypes.ContainsKey(enumName))
            {
                type = enumTypes[enumName];
            }
            else
            {
                // Matches only the assembly-qualified name, so the caller must pass that full
                // form.
                type = assembly.ExportedTypes.FirstOrDefault(o => o.AssemblyQualifiedName == enumName);
                if (type == null)
                {
                    throw new ArgumentException("Specified enum type could not be found", nameof(enumName));
                }

                enumTypes.Add(enumName, type);
            }

            // GetName returns null when no member has this value, and Parse then throws. When two
            // members share the value, GetName returns one of them.
            var enumVal = Enum.GetName(type, enumIndex);
            return Enum.Parse(type, enumVal);
        }

        public static object GetEnumByIndex(string enumName, int enumIndex)
        {
            Type type = null;
            if (enumTypes.ContainsKey(enumName))
            {
                type = enumTypes[enumName];
            }
            else
            {
                // Type.GetType without an assembly name searches only the calling assembly and the
                // core library, so other enums need an assembly-qualified name.
                type = Type.GetType(enumName);
                if (type == null)
                {
                    throw new ArgumentException("Specified enum type could not be found", nameof(enumName));
                }

                enumTypes.Add(enumName, type);
            }

            var enumVal = Enum.GetName(type, enumIndex);
            return Enum.Parse(type, enumVal);
        }

        public static int GetIndexByEnum(this object enumValue)
        {
            // Convert.ToInt32 throws OverflowException for underlying values outside the int
            // range.
            return Convert.ToInt32(enumValue);
        }

        public static string GetEnumDescription(Enum enumObj)
        {
            var attrArray = enumObj.GetType().GetField(enumObj.ToString()).GetCustomAttributes(false);

            if (attrArray.Length == 0)
            {
                return enumObj.ToString();
            }
            else
            {
                DescriptionAttribute attrib = attrArray.OfType<DescriptionAttribute>().FirstOrDefault();
                if (attrib != null)
                {
                    return attrib.Description;
                }
            }

            return enumObj.ToString();
        }

        #endregion Methods
    }
}

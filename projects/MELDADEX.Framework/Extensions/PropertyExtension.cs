/*
 * Reads a public instance property of any object by name, matching the name case-insensitively
 * through reflection; an unknown name yields null rather than an exception.
 */
using System.Reflection;

namespace MELDADEX.Framework.Extensions
{
    public static class PropertyExtension
    {
        public static object GetPropertyValue(this object sourceObject, string propName)
        {
            object result = null;
            var propInfo = sourceObject.GetType().GetProperty(propName,
                                                 BindingFlags.Public | BindingFlags.IgnoreCase | BindingFlags.Instance);
            result = propInfo?.GetValue(sourceObject, null);
            return result;
        }
    }
}

using System;

namespace MELDADEX.Framework.Helpers
{
    public static class TypeHelper
    {
        /// <summary>
        /// Gets the name of the type.
        /// </summary>
        public static string GetTypeName<T>()
        {
            var result = GetTypeName(typeof(T));
            return result;
        }
        /// <summary>
        /// Gets the name of the type.
        /// </summary>
        /// <param name="model">The model.</param>
        public static string GetTypeName<T>(T model)
        {
            var result = GetTypeName(typeof(T));
            return result;
        }
        /// <summary>
        /// Gets the name of the type.
        /// </summary>
        /// <param name="type">The type.</param>
        public static string GetTypeName(Type type)
        {
            var result = type.Name;
            return result;
        }

    }
}

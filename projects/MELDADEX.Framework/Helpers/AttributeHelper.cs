/*
 * Reflection helpers for model metadata: finding the property marked Key, building a short display
 * text from a property marked ToStringField (falling back to the key), and reading a property's
 * attribute. Lookups are cached per type in static dictionaries, so each property scan runs once
 * per type.
 */
using MELDADEX.Framework.Attributes;
using MELDADEX.Framework.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace MELDADEX.Framework.Helpers
{
    public static class AttributeHelper
    {
        #region Fields

        /// <summary>
        /// Only found properties are cached, so a type without a matching property is scanned again
        /// on every call.
        /// </summary>
        private static Dictionary<Type, PropertyInfo> keyProperties = new Dictionary<Type, PropertyInfo>();
        private static Dictionary<Type, Tuple<string, PropertyInfo>> toStringProperties = new Dictionary<Type, Tuple<string, PropertyInfo>>();

        #endregion Fields

        #region Methods

        public static PropertyInfo GetKeyProperty(this Type modelType)
        {
            if (keyProperties.ContainsKey(modelType))
            {
                return keyProperties[modelType];
            }

            // The first property from GetProperties that carries KeyAttribute wins.
            var prop = modelType.GetProperties().FirstOrDefault(o => o.GetCustomAttributes(typeof(KeyAttribute), false).Any());
            if (prop != null)
            {
                keyProperties[modelType] = prop;
                return prop;
            }

            return null;
        }

        public static string GetKeyPropertyName(this Type modelType)
        {
            // An empty string, not null, signals a type with no Key property.
            return GetKeyProperty(modelType)?.Name ?? string.Empty;
        }

        /// <summary>
        /// Get the value of the property has ToStringField attribute. Add " :  " before value
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static string GetToStringValue(object model)
        {
            var modelType = model.GetType();
            Tuple<string, PropertyInfo> propInfo = null;
            if (toStringProperties.ContainsKey(modelType))
            {
                propInfo = toStringProperties[modelType];
            }
            else
            {
                var prop = modelType.GetProperties().FirstOrDefault(o => o.GetCustomAttributes(typeof(ToStringFieldAttribute), false).Any());
                if (prop != null)
                {
                    var toStringAttr = prop.GetCustomAttributes<ToStringFieldAttribute>(false).FirstOrDefault();
                    // The label is the attribute's DisplayName, or the property name when that is
                    // blank. Example: a property Code marked ToStringField with no DisplayName and
                    // value ABC gives Code : "ABC".
                    propInfo = new Tuple<string, PropertyInfo>(string.IsNullOrWhiteSpace(toStringAttr.DisplayName) ? prop.Name : toStringAttr.DisplayName, prop);
                    toStringProperties[modelType] = propInfo;
                }
            }

            if (propInfo != null)
            {
                return $"{propInfo.Item1} : \"{propInfo.Item2.GetValue(model)}\"";
            }

            var key = GetKeyProperty(modelType);
            if (key != null)
            {
                return $"{key.Name} : \"{key.GetValue(model)}\"";
            }

            // Empty when the type has neither a ToStringField nor a Key property.
            return string.Empty;
        }

        public static T GetAttributeFrom<T>(this object instance, string propertyName) where T : Attribute
        {
            // Any failure, such as no property by that name, is swallowed and the method returns
            // null.
            try
            {
                var attrType = typeof(T);
                return (T)instance.GetType().GetProperty(propertyName).GetCustomAttributes(attrType, false).FirstOrDefault();
            }
            catch
            {
            }

            return default(T);
        }

        public static T GetAttributeFrom<T>(this Type instanceType, string propertyName) where T : Attribute
        {
            try
            {
                var attrType = typeof(T);
                return (T)instanceType.GetProperty(propertyName).GetCustomAttributes(attrType, false).FirstOrDefault();
            }
            catch
            {
            }

            return default(T);
        }

        #endregion Methods
    }
}

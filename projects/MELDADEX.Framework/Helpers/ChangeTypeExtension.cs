/*
 * Converts a loosely typed value to a requested type, either generically or by Type. A Nullable<T>
 * target is unwrapped first, and a null value for a nullable target returns null.
 */
using System;
using System.Collections.Concurrent;

namespace MELDADEX.Framework.Helpers
{
  public static class ChangeTypeExtension
  {
    public static T ChangeType<T>(Object value)
    {
      Type conversion = typeof(T);
      if (conversion.IsGenericType && conversion.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
      {
        if (value == null)
        {
          return default;
        }
        conversion = Nullable.GetUnderlyingType(conversion);
      }

      // For example, "5" with T as Int32? converts to Int32 5, which the cast then wraps back into
      // Int32?.
      return (T)Convert.ChangeType(value, conversion);
    }
    public static Object ChangeType(Object value, Type conversion)
    {
      if (conversion.IsGenericType && conversion.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
      {
        if (value == null)
        {
          return default;
        }
        conversion = Nullable.GetUnderlyingType(conversion);
      }

      return Convert.ChangeType(value, conversion);
    }
  }
}

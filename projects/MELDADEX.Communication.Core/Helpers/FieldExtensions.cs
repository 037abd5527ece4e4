/*
 * Extension methods that format a field's DefaultValue as a string through SqlValueHelper, using
 * Type for a Field and ForeignType for a ForeignField.
 */
using MELDADEX.Communication.Core.Models.Field;
using MELDADEX.Framework.Helpers;

namespace MELDADEX.Communication.Core.Helpers
{
    public static class FieldExtensions
    {
        public static string GetStringDefaultValue(this Field field)
		{
            return SqlValueHelper.GetStringDefaultValue(field.Type, field.DefaultValue);
        }
        public static string GetStringDefaultValue(this ForeignField field)
        {
            return SqlValueHelper.GetStringDefaultValue(field.ForeignType, field.DefaultValue);
        }
    }
}

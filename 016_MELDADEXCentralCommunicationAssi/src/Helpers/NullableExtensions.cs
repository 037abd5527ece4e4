using System;
using MELDADEX.Central.Communication.Assistant.Validations;
using MELDADEX.Framework.MVVM;
using System.ComponentModel.DataAnnotations;
using System.Windows.Controls;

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

/*
 * Defines a SubTitle attached property that any WPF element can carry, defaulting to an empty
 * string. GetSubTitle and SetSubTitle are the accessors that WPF and XAML use.
 */
using System.Windows;

namespace MELDADEX.Central.Communication.Assistant.Helpers
{
    public static class WindowHelper
    {
        public static readonly DependencyProperty SubTitleProperty =
            DependencyProperty.RegisterAttached("SubTitle", typeof(string), typeof(WindowHelper), new PropertyMetadata(string.Empty));

        public static string GetSubTitle(DependencyObject obj)
        {
            return (string)obj.GetValue(SubTitleProperty);
        }

        public static void SetSubTitle(DependencyObject obj, string value)
        {
            obj.SetValue(SubTitleProperty, value);
        }
    }
}

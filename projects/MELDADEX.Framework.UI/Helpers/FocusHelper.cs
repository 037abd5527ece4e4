/*
 * Adds three attached properties for WPF elements: focus an element when it loads, select all text
 * in a text box when it gets focus, and push one named property's binding to its source when focus
 * leaves. Each change callback subscribes or unsubscribes the element's focus events. Before
 * subscribing, it removes the same handler, so repeated sets leave only one subscription. When the
 * element unloads, the focus handlers are removed and a one-time Loaded handler is armed. On the
 * next load, that handler re-subscribes them according to the property values at that moment.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace MELDADEX.Framework.UI.Helpers
{
    public static class FocusHelper
    {
        public static bool GetFocusOnLoaded(DependencyObject obj)
        {
            return (bool)obj.GetValue(FocusOnLoadedProperty);
        }
        public static void SetFocusOnLoaded(DependencyObject obj, bool value)
        {
            obj.SetValue(FocusOnLoadedProperty, value);
        }

        public static string GetValidateOnLostFocus(DependencyObject obj)
        {
            return (string)obj.GetValue(ValidateOnLostFocusProperty);
        }
        public static void SetValidateOnLostFocus(DependencyObject obj, string value)
        {
            obj.SetValue(ValidateOnLostFocusProperty, value);
        }

        public static bool GetSelectAllOnFocus(DependencyObject obj)
        {
            return (bool)obj.GetValue(SelectAllOnFocusProperty);
        }
        public static void SetSelectAllOnFocus(DependencyObject obj, bool value)
        {
            obj.SetValue(SelectAllOnFocusProperty, value);
        }

        public static readonly DependencyProperty FocusOnLoadedProperty = DependencyProperty.RegisterAttached("FocusOnLoaded", typeof(bool), typeof(FocusHelper), new UIPropertyMetadata(false, OnFocusOnLoadedPropertyChanged));
        public static readonly DependencyProperty SelectAllOnFocusProperty = DependencyProperty.RegisterAttached("SelectAllOnFocus", typeof(bool), typeof(FocusHelper), new UIPropertyMetadata(false, OnSelectAllOnFocusPropertyChanged));
        /// <summary>
        /// Holds the name of a dependency property on the element, for example "Text". A null,
        /// empty or whitespace value turns the lost-focus update off.
        /// </summary>
        public static readonly DependencyProperty ValidateOnLostFocusProperty = DependencyProperty.RegisterAttached("ValidateOnLostFocus", typeof(string), typeof(FocusHelper), new UIPropertyMetadata(string.Empty, OnValidateOnLostFocusPropertyChanged));

        private static void OnFocusOnLoadedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement elem = d as FrameworkElement;
            if (elem == null)
                return;

            if ((bool)e.NewValue)
            {
                elem.Loaded += new RoutedEventHandler(Element_Loaded);
            }
        }
        private static void OnSelectAllOnFocusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBoxBase elem = d as TextBoxBase;
            if (elem == null)
                return;

            if ((bool)e.NewValue)
            {
                // Removing a handler that is not attached does nothing, so this
                // unsubscribe-then-subscribe sequence is safe to repeat.
                elem.GotFocus -= SelectAllGotFocus;
                elem.Unloaded -= Element_Unloaded;

                elem.GotFocus += SelectAllGotFocus;
                elem.Unloaded += Element_Unloaded;
            }
            else
            {
                elem.GotFocus -= SelectAllGotFocus;
                elem.Unloaded -= Element_Unloaded;
            }
        }
        private static void OnValidateOnLostFocusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement elem = d as FrameworkElement;
            if (elem == null)
                return;

            // Any non-blank name enables the lost-focus update. The name is not checked here; an
            // unknown name is only found at lost-focus time, where it quietly does nothing.
            if (e.NewValue != null && !string.IsNullOrWhiteSpace(e.NewValue.ToString()))
            {
                elem.LostFocus -= ValidateLostFocus;
                elem.Unloaded -= Element_Unloaded;

                elem.LostFocus += ValidateLostFocus;
                elem.Unloaded += Element_Unloaded;
            }
            else
            {
                elem.LostFocus -= ValidateLostFocus;
                elem.Unloaded -= Element_Unloaded;
            }
        }

        private static void Element_Loaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement newElem = sender as FrameworkElement;
            if (newElem == null)
                return;

            // Both FrameworkElement.Focus and Keyboard.Focus are called, so the element takes
            // keyboard focus as soon as it has loaded.
            newElem.Focus();

            IInputElement elem = newElem as IInputElement;
            if (elem != null)
            {
                Keyboard.Focus(elem);
            }
        }
        /// <summary>
        /// Detaches both focus handlers from the unloaded element and arms Element_Reloaded. The
        /// reload handler is removed before it is added, so repeated unloads still leave only one.
        /// </summary>
        private static void Element_Unloaded(object sender, RoutedEventArgs e)
        {
            (sender as FrameworkElement).LostFocus -= ValidateLostFocus;
            (sender as FrameworkElement).GotFocus -= SelectAllGotFocus;
            (sender as FrameworkElement).Loaded -= Element_Reloaded;
            (sender as FrameworkElement).Loaded += Element_Reloaded;
        }
        /// <summary>
        /// Runs on the next Loaded after an unload and first unsubscribes itself, so it fires only
        /// once per unload. It then re-adds each handler only if its attached property is still
        /// set. The TextBoxBase check matches the type that SelectAllOnFocus accepts.
        /// </summary>
        private static void Element_Reloaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement elem = sender as FrameworkElement;
            elem.Loaded -= Element_Reloaded;
            if (elem is TextBoxBase && GetSelectAllOnFocus(elem))
            {
                elem.GotFocus -= SelectAllGotFocus;
                elem.GotFocus += SelectAllGotFocus;
            }
            if (!string.IsNullOrWhiteSpace(GetValidateOnLostFocus(elem)))
            {
                elem.LostFocus -= ValidateLostFocus;
                elem.LostFocus += ValidateLostFocus;
            }
        }

        private static void SelectAllGotFocus(object sender, RoutedEventArgs e)
        {
            TextBoxBase textboxSelect = sender as TextBoxBase;
            if (textboxSelect != null)
            {
                textboxSelect.SelectAll();
            }
        }
        private static void ValidateLostFocus(object sender, RoutedEventArgs e)
        {
            FrameworkElement elem = sender as FrameworkElement;

            // LostFocus bubbles up from child elements. If keyboard focus has only moved to
            // another element inside this one, the binding is not updated yet.
            if (elem.IsKeyboardFocusWithin)
                return;

            string bindingPropertyName = GetValidateOnLostFocus(elem);
            if (string.IsNullOrWhiteSpace(bindingPropertyName))
                return;

            // Resolves the name against the element's runtime type; for example, "Text" on a
            // TextBox yields TextBox.TextProperty. An unknown name gives null and the method
            // returns.
            System.ComponentModel.DependencyPropertyDescriptor descriptor = System.ComponentModel.DependencyPropertyDescriptor.FromName(bindingPropertyName, elem.GetType(), elem.GetType());
            if (descriptor == null)
                return;

            DependencyProperty binding = descriptor.DependencyProperty;
            if (binding == null)
                return;

            // If that property has no binding there is nothing to push, so the method stops here.
            BindingExpression expression = BindingOperations.GetBindingExpression(elem, binding);
            if (expression == null)
                return;

            // Writes the element's current value back to the bound source, which also runs the
            // binding's validation at that moment.
            expression.UpdateSource();
        }
    }
}

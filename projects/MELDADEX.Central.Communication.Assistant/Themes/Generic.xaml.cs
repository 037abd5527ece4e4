/*
 * Handler code for the resource dictionary that keeps typed text in numeric text boxes parseable
 * as an int.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MELDADEX.Central.Communication.Assistant.Themes
{
    public partial class Generic: ResourceDictionary
    {
        private void NumericTextBox_OnPreviewTextInput(object d, TextCompositionEventArgs e)
        {
            var textbox = d as TextBox;
            var text = textbox.Text.Insert(textbox.SelectionStart, e.Text);
            // Marking the event handled cancels the keystroke, so typing "x" into "12" (making
            // "1x2") is dropped.
            e.Handled = !int.TryParse(text, out var val);
        }
    }
}

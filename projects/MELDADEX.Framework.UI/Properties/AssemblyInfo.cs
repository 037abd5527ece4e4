/*
 * Tells WPF that the default styles of the controls in this assembly are in Themes/Generic.xaml.
 */
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

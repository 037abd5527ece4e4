/*
 * Holds a connection string and a destination as string dependency properties, both empty by
 * default, for a themed template to display or edit. The control has no behaviour beyond its style
 * lookup.
 */
using System.Windows;
using System.Windows.Controls;

namespace MELDADEX.Central.Communication.Assistant.Controls;

public class VaultConfigurationControl : Control
{
    /// <summary>
    /// Plain PropertyMetadata means these properties bind one-way by default, unlike the SSL
    /// control's properties. A template that edits them needs an explicit two-way binding.
    /// </summary>
    public static readonly DependencyProperty ConnectionStringProperty =
        DependencyProperty.Register(nameof(ConnectionString), typeof(string), typeof(VaultConfigurationControl), new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty DestinationProperty =
        DependencyProperty.Register(nameof(Destination), typeof(string), typeof(VaultConfigurationControl), new PropertyMetadata(string.Empty));

    static VaultConfigurationControl()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(VaultConfigurationControl), new FrameworkPropertyMetadata(typeof(VaultConfigurationControl)));
    }

    public string ConnectionString
    {
        get => (string)GetValue(ConnectionStringProperty);
        set => SetValue(ConnectionStringProperty, value);
    }

    public string Destination
    {
        get => (string)GetValue(DestinationProperty);
        set => SetValue(DestinationProperty, value);
    }
}

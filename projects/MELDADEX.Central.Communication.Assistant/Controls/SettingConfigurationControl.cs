/*
 * Exposes a setting object and three boolean flags as dependency properties so a themed template
 * can bind to them. The control has no logic of its own, and all of its behaviour lives in the
 * style found through its default style key.
 */
using MELDADEX.Central.Communication.Settings;
using System.Windows;
using System.Windows.Controls;

namespace MELDADEX.Central.Communication.Assistant.Controls;

public class SettingConfigurationControl : Control
{
    /// <summary>
    /// No default metadata is given, so SettingConfig starts as null and the three bool properties
    /// start as false. A template must cope with a null setting.
    /// </summary>
    public static readonly DependencyProperty SettingConfigProperty =
        DependencyProperty.Register(nameof(SettingConfig), typeof(IRMHCSetting), typeof(SettingConfigurationControl));

    public static readonly DependencyProperty IsClientAppProperty =
        DependencyProperty.Register(nameof(IsClientApp), typeof(bool), typeof(SettingConfigurationControl));

    public static readonly DependencyProperty IsDebugModeProperty =
        DependencyProperty.Register(nameof(IsDebugMode), typeof(bool), typeof(SettingConfigurationControl));

    public static readonly DependencyProperty IsLogInitSyncProperty =
        DependencyProperty.Register(nameof(IsLogInitSync), typeof(bool), typeof(SettingConfigurationControl));

    /// <summary>
    /// Points the default style key at this type so WPF looks for the template in the theme
    /// resources. Without it, the lookup falls back to the base Control style.
    /// </summary>
    static SettingConfigurationControl()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(SettingConfigurationControl), new FrameworkPropertyMetadata(typeof(SettingConfigurationControl)));
    }

    public IRMHCSetting SettingConfig
    {
        get => (IRMHCSetting)GetValue(SettingConfigProperty);
        set => SetValue(SettingConfigProperty, value);
    }

    public bool IsClientApp
    {
        get => (bool)GetValue(IsClientAppProperty);
        set => SetValue(IsClientAppProperty, value);
    }

    public bool IsDebugMode
    {
        get => (bool)GetValue(IsDebugModeProperty);
        set => SetValue(IsDebugModeProperty, value);
    }

    public bool IsLogInitSync
    {
        get => (bool)GetValue(IsLogInitSyncProperty);
        set => SetValue(IsLogInitSyncProperty, value);
    }
}

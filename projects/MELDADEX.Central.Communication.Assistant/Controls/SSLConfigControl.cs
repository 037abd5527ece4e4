/*
 * Lets a user pick a PFX certificate file and enter its private-key password, and checks a
 * file-and-password pair by trying to load the certificate. The PrivateKey dependency property and
 * a templated PasswordBox are kept in step in both directions. Property changes flow through the
 * shared change callback into the box, and typing in the box writes back to PrivateKey. The
 * inequality checks on both sides stop each update from re-triggering the other.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;

namespace MELDADEX.Central.Communication.Assistant.Controls;

/// <summary>
/// The template must contain a PasswordBox with this name, because OnApplyTemplate dereferences it
/// without a null check.
/// </summary>
[TemplatePart(Name = PartPasswordBox, Type = typeof(PasswordBox))]
public class SSLConfigControl : Control
{
    public const string PartPasswordBox = "PART_PasswordBox";

    /// <summary>
    /// Both properties bind two-way by default, so a bound view model sees edits without setting
    /// Mode explicitly.
    /// </summary>
    public static readonly DependencyProperty PfxPathProperty = DependencyProperty.Register(
        nameof(PfxPath),
        typeof(string),
        typeof(SSLConfigControl),
        new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSSLConfigPropertyChanged)
    );

    public static readonly DependencyProperty PrivateKeyProperty = DependencyProperty.Register(
        nameof(PrivateKey),
        typeof(string),
        typeof(SSLConfigControl),
        new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSSLConfigPropertyChanged)
    );

    private PasswordBox? partPasswordBox;

    static SSLConfigControl()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(SSLConfigControl), new FrameworkPropertyMetadata(typeof(SSLConfigControl)));
    }

    /// <summary>
    /// Seeds the box from PrivateKey when the template is applied, then subscribes so that later
    /// typing flows back. A value set before this point reaches the box only through this seeding.
    /// </summary>
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        partPasswordBox = GetTemplateChild(PartPasswordBox) as PasswordBox;
        partPasswordBox!.Password = PrivateKey;
        partPasswordBox.PasswordChanged += PartPasswordBox_PasswordChanged;
    }

    public string PfxPath
    {
        get => (string)GetValue(PfxPathProperty);
        set => SetValue(PfxPathProperty, value);
    }

    public string PrivateKey
    {
        get => (string)GetValue(PrivateKeyProperty);
        set => SetValue(PrivateKeyProperty, value);
    }

    /// <summary>
    /// Runs for PfxPath as well as PrivateKey, but it only pushes the key into the box. It does so
    /// only once the template part exists and the two texts differ.
    /// </summary>
    private static void OnSSLConfigPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not SSLConfigControl sslControl)
        {
            return;
        }

        if (sslControl.partPasswordBox != null && sslControl.PrivateKey != sslControl.partPasswordBox.Password)
        {
            sslControl.partPasswordBox.Password = sslControl.PrivateKey;
        }
    }

    private void PartPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
    {
        if (partPasswordBox!.Password != PrivateKey)
        {
            PrivateKey = partPasswordBox.Password;
        }
    }

    /// <summary>
    /// Returns true when the certificate loads with the password, and false when the low 16 bits of
    /// the cryptographic HResult equal the constant below. It throws for a missing file or any
    /// other cryptographic failure, and errors from reading the file propagate unchanged.
    /// </summary>
    public bool VerifyPassword(string pfxPath, string password)
    {
        if (!File.Exists(pfxPath))
        {
            throw new Exception("Pfx File does not exists.");
        }

        byte[] certData = File.ReadAllBytes(pfxPath);
        try
        {
            using var certificate = new X509Certificate2(certData, password);
        }
        catch (CryptographicException ex)
        {
            const int errorPasswordIsWrong = 86;
            // Masking with 0xFFFF keeps only the code part of the HResult, so the comparison
            // ignores the facility and severity bits.
            if ((ex.HResult & 0xFFFF) == errorPasswordIsWrong)
            {
                return false;
            }

            throw new Exception("Pfx File or password(private key) doesn't match or can't be validated.");
        }

        return true;
    }
}

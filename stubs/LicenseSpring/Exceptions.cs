// Stand-in for the LicenseSpring licence-server SDK's exception types that the callers catch or test for.
using System;

namespace LicenseSpring
{
    public class LicenseSpringException : Exception
    {
        public LicenseSpringException(string message) : base(message) { }
    }

    /// <summary>The licence server could not be reached.</summary>
    public class NetworkException : LicenseSpringException
    {
        public NetworkException(string message) : base(message) { }
    }

    /// <summary>The licence server answered with an error of its own.</summary>
    public class LicenseServerException : LicenseSpringException
    {
        public LicenseServerException(string message) : base(message) { }
    }

    public class FloatingTimeoutExpiredException : LicenseSpringException
    {
        public FloatingTimeoutExpiredException(string message) : base(message) { }
    }

    public class MaxFloatingReachedException : LicenseSpringException
    {
        public MaxFloatingReachedException(string message) : base(message) { }
    }

    public class DeviceNotLicensedException : LicenseSpringException
    {
        public DeviceNotLicensedException(string message) : base(message) { }
    }

    public class LicenseDisabledException : LicenseSpringException
    {
        public LicenseDisabledException(string message) : base(message) { }
    }

    public class LicenseInactiveException : LicenseSpringException
    {
        public LicenseInactiveException(string message) : base(message) { }
    }

    public class LicenseDeletedException : LicenseSpringException
    {
        public LicenseDeletedException(string message) : base(message) { }
    }

    public class TrialLicenseExpiredException : LicenseSpringException
    {
        public TrialLicenseExpiredException(string message) : base(message) { }
    }
}

namespace LicenseSpring.NetworkCredentials
{
    // The callers only import this namespace (`using LicenseSpring.NetworkCredentials;`); this type
    // exists so that the namespace does. Nothing here sends credentials anywhere.
    internal static class NamespaceAnchor
    {
    }
}

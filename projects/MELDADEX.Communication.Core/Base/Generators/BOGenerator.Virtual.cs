/*
 * Exposes the entry assembly's version string, computed once and then shared by all instances.
 */
using System.Reflection;

namespace MELDADEX.Communication.Core.Base.Generators;

public abstract partial class BOGenerator
{
    protected static string AssemblyVersion
    {
        get
        {
            // The lookup runs again for as long as the cached value is blank.
            if (string.IsNullOrWhiteSpace(assemblyVersion))
            {
                assemblyVersion = Assembly.GetEntryAssembly().GetName().Version.ToString();
            }

            return assemblyVersion;
        }
    }

    private static string assemblyVersion;
}

/*
 * License contract initialized with its own argument.
 */
using MELDADEX.Framework.Arguments;

namespace MELDADEX.Framework.Structural
{
    public interface IRMHLicense<TArg> : IRMHLicense where TArg : MELDADEXLicenseInitArgument
    {
        string InstanceName { get; }
        bool IsInitialized { get; }
        void Initialize(TArg argument);
    }
}

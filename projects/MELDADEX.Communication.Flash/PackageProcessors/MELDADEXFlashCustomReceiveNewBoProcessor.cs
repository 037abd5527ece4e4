/*
 * Turns incoming new business object packages into command extension calls. After the base
 * processing, a package is kept only if it is addressed to this service's destination and carries
 * a business command. Its compressed JSON payload is decompressed and deserialized, and the
 * command name is resolved through CommandExtensionMapper to the extension that executes it.
 */
using Newtonsoft.Json;
using MELDADEX.Communication.Core.Helpers;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using System.Linq;

namespace MELDADEX.Communication.Flash.PackageProcessors;

public class MELDADEXFlashCustomReceiveNewBoProcessor : MELDADEXFlashPackageReceiveNewBoProcessor
{
    public Components.MELDADEXFlashCustomService CustomService => (Components.MELDADEXFlashCustomService)InitArgument.Service;
    public Components.MELDADEXFlashCustomServiceContext CustomServiceContext => (Components.MELDADEXFlashCustomServiceContext)InitArgument.ServiceContext;
    protected override void OnProcessReceiveNewBO(RMHDTOReceiveNewBOPackage package)
    {
        base.OnProcessReceiveNewBO(package);
        // BreakdownDestination yields the destination numbers the package targets; the package is
        // ignored unless the current destination is among them.
        if (!FlashContext.BreakdownDestination(package.ToDestination).Any(o => o == (int)Service.CurrentDestination))
        {
            return;
        }

        if (package.DataRootType != DataRootType.Command) return;
        var data = JsonConvert.DeserializeObject<BusinessCommand>(DataStringHelper.Decompress(package.BusinessObjectData));
        if (data == null || !CustomServiceContext.CommandExtensionMapper.ContainsKey(data.CommandName)) return;
        // There are two lookups: the command name maps to an extension Name, filled in LoadMef,
        // and that Name maps to the extension instance.
        CustomServiceContext.CommandExtensions[CustomServiceContext.CommandExtensionMapper[data.CommandName]].Execute(data);
    }
}

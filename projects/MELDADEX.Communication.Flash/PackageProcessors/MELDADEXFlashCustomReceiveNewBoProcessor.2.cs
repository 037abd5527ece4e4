/*
 * Adds command dispatch to the standard new-BO handling. After base processing, a package goes
 * further only if the service's current destination is among those expanded from its
 * ToDestination. Command payloads are then decompressed, deserialized as a BusinessCommand and
 * executed by the command extension that CommandExtensionMapper names for its CommandName.
 */
using System.Linq;
using Newtonsoft.Json;
using MELDADEX.Communication.Core.Helpers;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using MELDADEX.Communication.Flash.PackageProcessors;

namespace MELDADEX.Communication.Flash.PackageProcessors
{
  public class MELDADEXFlashCustomReceiveNewBoProcessor : MELDADEXFlashPackageReceiveNewBoProcessor
  {
    public MELDADEXFlashCustomService      CustomService      => (MELDADEXFlashCustomService)InitArgument.Service;
    public MELDADEXFlashCustomServiceContext CustomServiceContext => (MELDADEXFlashCustomServiceContext)InitArgument.ServiceContext;

    protected override void OnProcessReceiveNewBO(RMHDTOReceiveNewBOPackage package)
    {
      base.OnProcessReceiveNewBO(package);
      if (!FlashContext.BreakdownDestination(package.ToDestination).Any(o => o == (Destination)Service.CurrentDestination))
        return;

      if (package.DataRootType == DataRootType.Command)
      {
        var command = JsonConvert.DeserializeObject<BusinessCommand>(DataStringHelper.Decompress(package.BusinessObjectData));
        // Null payloads and command names with no mapping are dropped without logging, and
        // non-command root types get nothing beyond base processing.
        if (command == null || !CustomServiceContext.CommandExtensionMapper.ContainsKey(command.CommandName))
          return;
        CustomServiceContext.CommandExtensions[CustomServiceContext.CommandExtensionMapper[command.CommandName]].Execute(command);
      }
    }
  }
}

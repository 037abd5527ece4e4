/*
 * Lets a service hand work to the hub: a command with its parameter, or a business object carrying
 * jobs, is wrapped in a receive-new-business-object package addressed to a destination, tagged
 * with the caller's sync id, serialized and sent through the inherited Send. Initialization adds
 * nothing to the base.
 */
using MELDADEX.Communication.Core.Helpers;
using MELDADEX.Communication.Core.Models;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components.BaseClasses;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Communication.Flash.Enums;
using MELDADEX.Communication.Flash.Extensions;
using MELDADEX.Communication.Flash.Models;
using MELDADEX.Communication.Flash.Models.DTOPackages;
using MELDADEX.Communication.Flash.Models.VaultEntries;
using System;
using System.Threading.Tasks;

namespace MELDADEX.Communication.Flash.Components.Services.Proxies;

public class MELDADEXFlashHubProxy : MELDADEXFlashServiceProxy<MELDADEXFlashHubConfig, MELDADEXFlashHubProxyInitArgument>, IRMHFlashHubProxy
{
    protected override void OnInitialize(MELDADEXFlashHubProxyInitArgument argument)
    {
        base.OnInitialize(argument);
    }

    public async Task AddCommandToHolder(string commandName,
                                         BusinessCommandParameter commandParameter,
                                         Guid syncGuid,
                                         Destination destination)
    {
        // The package name falls back to the command name when the parameter has no Description; a
        // feedback parameter for group "A" is named "Feedback for A". Command name and parameter
        // are compressed together into the payload.
        RMHDTOReceiveNewBOPackage package = new(this)
        {
            ToDestination = destination,
            PackageId = syncGuid,
            DataRootType = DataRootType.Command,
            PackageName = string.IsNullOrEmpty(commandParameter.Description) ? commandName : commandParameter.Description,
            PackageType = MELDADEXFlashDTOPackageType.ReceiveNewBO,
            BusinessObjectData = DataStringHelper.Compress(commandName, commandParameter)
        };
        await Send(package.SerializePackage());

    }

    public async Task AddJobToHolder(BusinessObject businessObject, Guid syncGuid, Destination destination)
    {
        // Objects without jobs are skipped, and nothing is sent.
        if (businessObject.Jobs == null || businessObject.Jobs.Count == 0)
            return;

        // Changes the caller's object in place, before it is passed to Assign.
        businessObject.Destination = destination.ToString();
        RMHDTOReceiveNewBOPackage package = new(this)
        {
            ToDestination = destination,
            PackageId = syncGuid
        };

        package.Assign(businessObject);
        await Send(package.SerializePackage());
    }


}

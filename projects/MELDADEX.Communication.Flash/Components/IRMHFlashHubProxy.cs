/*
 * Hub proxy through which a service hands the hub either a business object as a job or a named
 * command with its parameter, for a destination and tagged with a sync Guid.
 */
using System;
using System.Threading.Tasks;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Communication.Core.Models;

namespace MELDADEX.Communication.Flash.Components;

public interface IRMHFlashHubProxy : IRMHFlashServiceProxy<MELDADEXFlashHubConfig, MELDADEXFlashHubProxyInitArgument>
{
    Task AddJobToHolder(BusinessObject businessObject, Guid syncGuid, Destination destination);
    Task AddCommandToHolder(string commandName, BusinessCommandParameter commandParameter, Guid syncGuid, Destination destination);
}

/*
 * Setup argument for the central event viewer entry factory, adding a settable vault list that
 * stays null until assigned.
 */
using System.Collections.Generic;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components;

namespace MELDADEX.Central.Communication.Arguments;

public class CentralEventViewerEntryFactoryArgument : MELDADEXFlashComponentInitArgument
{
    public List<IRMHFlashVault> Vaults { get; set; }
}

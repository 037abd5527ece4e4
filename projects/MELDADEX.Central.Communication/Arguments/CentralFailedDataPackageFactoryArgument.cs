/*
 * Setup argument for the central failed data package factory, adding a settable vault list that
 * stays null until assigned.
 */
using System.Collections.Generic;
using MELDADEX.Communication.Flash.Arguments;
using MELDADEX.Communication.Flash.Components;

namespace MELDADEX.Central.Communication.Arguments;

public class CentralFailedDataPackageFactoryArgument : MELDADEXFlashComponentInitArgument
{
    public List<IRMHFlashVault> Vaults { get; set; }
}

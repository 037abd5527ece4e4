/*
 * Carries the flash service, flash context and shared service context that a package processor
 * gets at initialization, on top of the base component init data.
 */
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Components.BaseClasses;

namespace MELDADEX.Communication.Flash.Arguments
{
    public class MELDADEXFlashPackageProcessorInitArgument : MELDADEXFlashComponentInitArgument
    {
        public IRMHFlashService Service { get; set; }
        public IRMHFlashContext FlashContext { get; set; }
        public MELDADEXFlashServiceContext ServiceContext { get; set; }
    }
}

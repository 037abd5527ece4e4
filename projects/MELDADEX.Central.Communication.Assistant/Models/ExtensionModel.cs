/*
 * Data holder for one extension that pairs descriptive text fields with the live
 * IRMHFlashAssistantExtension object and its MELDADEXFlashExtensionConfiguration; it adds only
 * settable properties and no behavior to MELDADEXFlashComponent.
 */
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Communication.Flash.Components.Services.Extensions;

namespace MELDADEX.Central.Communication.Assistant.Models
{
    public class ExtensionModel : MELDADEXFlashComponent
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string Assembly { get; set; }
        public string Version { get; set; }

        public IRMHFlashAssistantExtension AssistantExtension { get; set; }

        public MELDADEXFlashExtensionConfiguration ExtensionConfig { get; set; }
    }
}

/*
 * Settable state for the wizard: a hub configuration object plus server IP and configuration path
 * strings, with no logic.
 */
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Components.Services.Configurations;

namespace MELDADEX.Central.Communication.Assistant.Models
{
    public class MELDEZOWizardContext : MELDADEXFlashComponent
    {
        public MELDADEXFlashHubConfig FlashHubConfig { get; set; }
        public string ServerIp { get; set; }
        public string ConfigPath { get; set; }
    }      
}

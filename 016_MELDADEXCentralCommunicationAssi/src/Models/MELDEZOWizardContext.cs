using MELDADEX.Central.Communication.Assistant.Models.Integrations;
using MELDADEX.Central.Communication.Models.Integrations;
using MELDADEX.Communication.Flash.Components;
using MELDADEX.Communication.Flash.Components.Services;
using MELDADEX.Communication.Flash.Components.Services.Configurations;
using MELDADEX.Communication.Flash.Services.Converters;
using System.Xml.Serialization;

namespace MELDADEX.Central.Communication.Assistant.Models
{
    public class MELDEZOWizardContext : MELDADEXFlashComponent
    {
        public MELDADEXFlashHubConfig FlashHubConfig { get; set; }
        public string ServerIp { get; set; }
        public string ConfigPath { get; set; }
    }      
}

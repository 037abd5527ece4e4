/*
 * Carries the central-mode settings; its property names match the column aliases the read query
 * maps and the XML elements the save writes.
 */
namespace MELDADEX.Central.Data.Models
{
    public class MELDADEXCentralModel
    {
        public bool CentralMode { get; set; }
        public string ServerURL { get; set; }
        public string HubURL { get; set; }
        public bool IsForceUpdate { get; set; }
        public bool DoNotAllowNegativeTendering { get; set; }
        public string CodeRandomWeightEAN13 { get; set; }
    }
}

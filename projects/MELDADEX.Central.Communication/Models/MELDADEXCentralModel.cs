/*
 * Plain settings holder that defaults to central mode off with no server address.
 */
namespace MELDADEX.Central.Communication.Models
{
    public class MELDADEXCentralModel
    {
        public bool CentralMode { get; set; } = false;
        public string ServerURL { get; set; } = null;
    }
}

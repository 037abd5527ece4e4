/*
 * Holds the LicenseSpring API and shared keys together with watchdog, heartbeat and grace timing
 * values, filled by assignment or JSON.
 */
namespace MELDADEX.Central.Communication.Store.Components
{
    public class MELDEZOStoreLicenseSetting
    {
        public string ApiKey { get; set; }
        public string SharedKey { get; set; }
        public int WatchDogInterval { get; set; }
        public int PanicHeartbeat { get; set; }
        public int GraceHeartbeat { get; set; }
        public double GracePeriod { get; set; }
    }
}

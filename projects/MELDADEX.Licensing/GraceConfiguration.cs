/*
 * Timing for the licence engine. WatchDogInterval and the heartbeats are in seconds, the grace
 * period in minutes.
 */
namespace MELDADEX.Licensing
{
    public class GraceConfiguration
    {
        /// <summary>
        /// Seconds between licence checks while the licence is good.
        /// </summary>
        public uint WatchDogInterval { get; set; }

        /// <summary>
        /// Carried with the other timings; the engine's rules do not use it.
        /// </summary>
        public int PanicHeartbeat { get; set; }

        /// <summary>
        /// Seconds between checks while the offline grace period runs.
        /// </summary>
        public int GraceHeartbeat { get; set; }

        /// <summary>
        /// How long the application may run without a passing check, counted from the last one
        /// that passed.
        /// </summary>
        public double GracePeriodMinutes { get; set; }

        public string ProductCode { get; set; }
        public string AppCode { get; set; }
    }
}

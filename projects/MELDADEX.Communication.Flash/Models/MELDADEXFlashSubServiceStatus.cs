namespace MELDADEX.Communication.Flash.Models
{
    using MELDADEX.Communication.Core.Models;
    using MELDADEX.Communication.Flash.Enums;
    using MELDADEX.Framework.Structural.BaseClasses;
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.ServiceProcess;

    /// <summary>
    /// Represents status of SubService.
    /// </summary>
    public class MELDADEXFlashSubServiceStatus : MELDADEXPocoComponent
    {
        /// <summary>
        /// Maximum time could not listen the status of service.
        /// </summary>
        public static readonly TimeSpan LostTimeout = TimeSpan.FromSeconds(60);

        /// <summary>
        /// Inteval time to invoke to Window Hosting Service to get status actual status.
        /// </summary>
        public static readonly TimeSpan HostingStatusUpdateInterval = TimeSpan.FromSeconds(3);

        /// <summary>
        /// Watch used to manage status of host service.
        /// </summary>
        private Stopwatch hostingStatusUpdateWatch = new Stopwatch();

        /// <summary>
        /// Last known status of hosting windows service.
        /// </summary>
        private ServiceControllerStatus hostingStatus = ServiceControllerStatus.Stopped;

        /// <summary>
        /// Creates the new SubService Status.
        /// </summary>
        public MELDADEXFlashSubServiceStatus()
        {

        }
        /// <summary>
        /// Creates the new SubService Status.
        /// </summary>
        public MELDADEXFlashSubServiceStatus(Guid serviceID, string serviceName)
            : this(serviceID, serviceName, MELDADEXFlashServiceType.Unknown)
        {

        }
        /// <summary>
        /// Creates the new SubService Status.
        /// </summary>
        public MELDADEXFlashSubServiceStatus(Guid serviceID, string serviceName, MELDADEXFlashServiceType serviceType)
        {
            // Update 
            this.ServiceID = serviceID;
            this.ServiceName = serviceName;
            this.ServiceType = serviceType;

        }

        /// <summary>
        /// Unique identification of service.
        /// </summary>
        public Guid ServiceID { get; set; }

        /// <summary>
        /// Name of service.
        /// </summary>
        public string ServiceName { get; set; }

        /// <summary>
        /// Service type.
        /// </summary>
        public MELDADEXFlashServiceType ServiceType { get; set; }

        /// <summary>
        /// Current state of <see cref="MELDADEXFlashSubService"/>
        /// </summary>
        public MELDADEXFlashServiceState ServiceState { get; set; }

        /// <summary>
        /// Last seen time from signal.
        /// </summary>
        public DateTime LastSeenTime { get; set; }

        /// <summary>
        /// Description of current state of service.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Hosting status of servcie.
        /// <para>Since the RPC communication is blocing and the service is too busy so response Delay, hence the Host Status will bê Running all time.
        /// <br/> This properties is used to handle worst case, a Fallback mechanism </para>
        /// <para>So using HostingStatus == running is more precise.</para>
        /// </summary>
        public ServiceControllerStatus HostingStatus => this.GetHostingStatus();


        /// <summary>
        /// Update SubService status communication.
        /// </summary>
        public void UpdateStatus(MELDADEXFlashServiceState state, string description)
        {
            // Update state.
            this.ServiceState = state;

            // Update Description
            this.Description = description;

            // Update time
            this.LastSeenTime = DateTime.Now;

        }

        /// <summary>
        /// Get the actual hosting service status.
        /// </summary>
        /// <returns></returns>
        public ServiceControllerStatus GetHostingStatus()
            => this.GetHostingStatus(false);


        /// <summary>
        /// Get status of hosting service.
        /// </summary>
        /// <param name="force"> force update the status </param>
        /// <returns></returns>
        public ServiceControllerStatus GetHostingStatus(bool force)
        {
            // Check for force status or due to interval timer configuration
            if (force || !this.hostingStatusUpdateWatch.IsRunning || this.hostingStatusUpdateWatch.Elapsed > MELDADEXFlashSubServiceStatus.HostingStatusUpdateInterval)
            {

                // Create new service controller
                using (var _controller = new ServiceController(this.ServiceName))
                {
                    // Update status
                    this.hostingStatus = _controller.Status;
                }

                // Stop Watch
                this.hostingStatusUpdateWatch.Stop();

                // Restart Watch
                this.hostingStatusUpdateWatch.Restart();

            }

            // Return actual hosting status
            return this.hostingStatus;
        }

        /// <summary>
        /// Get state of service by this status instance.
        /// </summary>
        /// <returns></returns>
        public bool IsLost()
        {

            // Try to find out state of service by ellapsed time from last signal.
            return DateTime.Now - this.LastSeenTime >= MELDADEXFlashSubServiceStatus.LostTimeout;

        }


    }
}

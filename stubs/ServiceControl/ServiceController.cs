// Stand-in for System.ServiceProcess.ServiceController (the Windows service manager client), with
// only the members the code base calls. Services are the records kept by ServiceRecord: Status is
// Running while the service's recorded process lives and Stopped otherwise.
using System;
using System.Linq;
using System.Threading;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class ServiceController : IDisposable
    {
        private ServiceRecord record;

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        private ServiceController(ServiceRecord record)
        {
            ServiceName = record.Name;
            this.record = record;
        }

        public string ServiceName { get; }

        public void Dispose()
        {
        }

        /// <summary>Read afresh on every call; throws InvalidOperationException for a service that does not exist.</summary>
        public ServiceControllerStatus Status
        {
            get
            {
                Refresh();
                return Record.IsRunning ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
            }
        }

        public static ServiceController[] GetServices()
        {
            return ServiceRecord.LoadAll().Select(r => new ServiceController(r)).ToArray();
        }

        /// <summary>Re-reads the service's record.</summary>
        public void Refresh()
        {
            record = ServiceRecord.Load(ServiceName);
        }

        public void Start()
        {
            Refresh();
            if (Record.IsRunning) throw new InvalidOperationException($"Cannot start service {ServiceName} on computer '.': an instance of the service is already running.");
            Record.Launch();
        }

        public void Stop()
        {
            Refresh();
            if (!Record.IsRunning) throw new InvalidOperationException($"Cannot stop {ServiceName} service on computer '.': the service has not been started.");
            Record.Terminate();
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            WaitForStatus(desiredStatus, Timeout.InfiniteTimeSpan);
        }

        /// <summary>Polls the status every 250 ms; throws System.TimeoutException when the timeout passes first.</summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime deadline = timeout == Timeout.InfiniteTimeSpan ? DateTime.MaxValue : DateTime.UtcNow + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.UtcNow >= deadline) throw new TimeoutException($"Time out has expired and the operation has not been completed (service {ServiceName}, waiting for {desiredStatus}).");
                Thread.Sleep(250);
            }
        }

        private ServiceRecord Record => record ?? throw new InvalidOperationException($"Service {ServiceName} was not found on computer '.'.");
    }
}

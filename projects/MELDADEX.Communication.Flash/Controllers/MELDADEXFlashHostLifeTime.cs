using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.Internal;
using Microsoft.Extensions.Hosting.WindowsServices;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace MELDADEX.Communication.Flash.Controllers
{
    /// <summary>
    /// Host lifetime of a flash service: the Windows service lifetime when the process runs as a
    /// Windows service, otherwise the console lifetime (Ctrl+C or SIGTERM stops the host).
    /// The Windows one is named by type, because it derives from ServiceBase, which the
    /// service-manager stand-in this builds against does not have.
    /// </summary>
    public class MELDADEXFlashHostLifeTime : IHostLifetime, IDisposable
    {
        private const string WindowsServiceLifetimeType = "Microsoft.Extensions.Hosting.WindowsServices.WindowsServiceLifetime, Microsoft.Extensions.Hosting.WindowsServices";

        private readonly IHostLifetime lifetime;

        public MELDADEXFlashHostLifeTime(IServiceProvider services, IHostEnvironment environment, IHostApplicationLifetime applicationLifetime,
            ILoggerFactory loggerFactory, IOptions<HostOptions> hostOptions, IOptions<ConsoleLifetimeOptions> consoleOptions)
        {
            if (OperatingSystem.IsWindows() && WindowsServiceHelpers.IsWindowsService())
                lifetime = (IHostLifetime)ActivatorUtilities.CreateInstance(services, Type.GetType(WindowsServiceLifetimeType, true));
            else
                lifetime = new ConsoleLifetime(consoleOptions, environment, applicationLifetime, hostOptions, loggerFactory);
        }

        public Task WaitForStartAsync(CancellationToken cancellationToken) => lifetime.WaitForStartAsync(cancellationToken);

        public Task StopAsync(CancellationToken cancellationToken) => lifetime.StopAsync(cancellationToken);

        public void Dispose() => (lifetime as IDisposable)?.Dispose();
    }
}

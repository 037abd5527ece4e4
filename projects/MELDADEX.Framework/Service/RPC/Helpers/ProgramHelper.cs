/*
 * Starts a web host for the given startup class: Main builds the host from CreateHostBuilder and
 * runs it, blocking until shutdown.
 */
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;

namespace MELDADEX.Framework.Service.RPC.Helpers
{
    public static class ProgramHelper
    {
        public static void Main<TStartup>(string[] args)
            where TStartup : class
        {
            CreateHostBuilder<TStartup>(args).Build().Run();
        }
        public static IHostBuilder CreateHostBuilder<TStartup>(string[] args)
            where TStartup : class
        {
            // The default builder reads args, configuration and logging, and UseWindowsService
            // lets the host also run as a Windows service.
            return Host.CreateDefaultBuilder(args)
                .UseWindowsService()
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    webBuilder.UseStartup<TStartup>();
                });
        }
    }
}

/*
 * Shared startup steps for a gRPC service host: ConfigureServices registers code-first gRPC, and
 * Configure builds the pipeline that routes calls to TRPCService.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using ProtoBuf.Grpc.Server;

namespace MELDADEX.Framework.Service.RPC.Helpers
{
    public class StartupHelper
    {
        public static void ConfigureServices(IServiceCollection services) 
        {
            // MapGrpcService in Configure needs these registrations, so this must run first.
            services.AddCodeFirstGrpc();
        }

        public static void Configure<TRPCService>(IApplicationBuilder app, IWebHostEnvironment env)
            where TRPCService : class
        {
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }

            // Routing has to come before UseEndpoints so requests can be matched to the mapped
            // endpoints.
            app.UseRouting();

            app.UseEndpoints(endpoints =>
            {
                endpoints.MapGet("/", async context =>
                {
                    await context.Response.WriteAsync("Hello World!");
                });

                // Exposes TRPCService's contract operations as gRPC methods beside the plain GET
                // at the root.
                endpoints.MapGrpcService<TRPCService>();
            });
        }
    }
}

/*
 * Starts the service. Main builds the host from Startup, creates the database schema if it is
 * missing, seeds it, and only then runs the host. Because seeding finishes before RunAsync, no
 * request is served before it.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Requests.Infrastructure;

namespace Requests.API
{
    public class Program
    {
        public static async Task Main(string[] args)
        {
            var host = CreateHostBuilder(args).Build();
            await InitializeDatabaseAsync(host.Services);
            await host.RunAsync();
        }

        public static async Task InitializeDatabaseAsync(IServiceProvider services)
        {
            // RequestsContext is registered as scoped, so a scope is needed to resolve it outside
            // a request; disposing the scope disposes the context.
            using var scope = services.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<RequestsContext>();
            // EnsureCreatedAsync creates the schema from the model when the database does not
            // exist and does nothing when it does; it does not apply migrations.
            await context.Database.EnsureCreatedAsync();
            await new RequestsContextSeed().SeedAsync(context, scope.ServiceProvider.GetRequiredService<Microsoft.AspNetCore.Hosting.IHostingEnvironment>());
        }

        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .ConfigureWebHostDefaults(webBuilder => webBuilder.UseStartup<Startup>());
    }
}

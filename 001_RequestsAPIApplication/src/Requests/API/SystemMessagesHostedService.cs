/*
 * Runs a background loop that waits one interval, opens a fresh DI scope, and asks the scoped
 * ISystemMessageNotificationService to dequeue system messages. The loop repeats until the host
 * stops, and since the wait comes first, the first pass runs one interval after startup.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Requests.API.Application.Abstractions;

namespace Requests.API
{
    /// <summary>
    /// Calls DequeueSystemMessages every AppSettings:SystemMessagesIntervalSeconds, in a scope of its own.
    /// </summary>
    public class SystemMessagesHostedService : BackgroundService
    {
        private readonly IServiceScopeFactory _scopeFactory;
        private readonly TimeSpan _interval;

        public SystemMessagesHostedService(IServiceScopeFactory scopeFactory, IConfiguration configuration)
        {
            _scopeFactory = scopeFactory;
            // Defaults to 300 seconds when the setting is absent; for example, a value of 60 gives
            // a pass every minute plus the pass's own running time.
            _interval = TimeSpan.FromSeconds(configuration.GetValue("AppSettings:SystemMessagesIntervalSeconds", 300));
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                // Cancelling during the delay throws OperationCanceledException, which ends
                // ExecuteAsync when the host shuts down.
                await Task.Delay(_interval, stoppingToken);
                // A new scope per pass gives each run its own scoped services and RequestsContext.
                // The using declaration disposes them at the end of each iteration.
                using var scope = _scopeFactory.CreateScope();
                await scope.ServiceProvider.GetRequiredService<ISystemMessageNotificationService>().DequeueSystemMessages();
            }
        }
    }
}

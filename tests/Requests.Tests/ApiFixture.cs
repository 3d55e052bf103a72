using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Npgsql;
using Requests.API;
using Xunit;

namespace Requests.Tests
{
    /// <summary>
    /// The API in-process through its own Program and Startup, on a database of the tests' own,
    /// with the services stand-in (stubs/Services) started beside it on a loopback port.
    /// </summary>
    public class ApiFixture : IAsyncLifetime
    {
        // Another database and port can be named, so that two runs can go on side by side.
        public static readonly string ConnectionString = $"Host=localhost;Database={Environment.GetEnvironmentVariable("REQUESTS_TEST_DB") ?? "requests_tests"};Username=postgres;Password=postgres";
        /// <summary>
        /// Both the API's service URLs and the Stub client point at this loopback address.
        /// </summary>
        public static readonly string StubUrl = $"http://127.0.0.1:{Environment.GetEnvironmentVariable("REQUESTS_TEST_STUB_PORT") ?? "5105"}";

        public WebApplicationFactory<Program> Factory { get; private set; }
        public HttpClient Stub { get; } = new HttpClient { BaseAddress = new Uri(StubUrl) };
        private Process _stub;

        /// <summary>
        /// Reads the content root from the host that Factory builds, so it works only after
        /// InitializeAsync has set Factory.
        /// </summary>
        public string ContentRoot => ((Microsoft.AspNetCore.Hosting.IWebHostEnvironment)Factory.Services.GetService(typeof(Microsoft.AspNetCore.Hosting.IWebHostEnvironment))).ContentRootPath;

        public async Task InitializeAsync()
        {
            // Dropping first means each run starts from an empty database, whatever an earlier run
            // left in it.
            await RecreateDatabaseAsync(ConnectionString);
            var settings = new Dictionary<string, string> { ["ConnectionStrings:DefaultConnection"] = ConnectionString };
            foreach (var key in new[] { "AppSettings:LocationsUrl", "AppSettings:IdentityUrl", "Modules:Messaging:Url", "Modules:Chat:Url", "Modules:Notifications:Url", "FileStorageV2Url" })
                settings[key] = StubUrl;
            // These in-memory settings are added after the API's own configuration sources, so
            // they win over its connection string and service URLs.
            Factory = new WebApplicationFactory<Program>().WithWebHostBuilder(b => b.ConfigureAppConfiguration(c => c.AddInMemoryCollection(settings)));
            await Program.InitializeDatabaseAsync(Factory.Services);

            // Five levels up from the test output folder, as in
            // tests/Requests.Tests/bin/<configuration>/<framework>, is the folder that holds
            // stubs.
            var root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
            var dll = Directory.GetFiles(Path.Combine(root, "stubs/Services/bin"), "Services.dll", SearchOption.AllDirectories)[0];
            _stub = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {StubUrl} --ConnectionStrings:DefaultConnection=\"{ConnectionString}\"")
            {
                WorkingDirectory = Path.Combine(root, "stubs/Services"),
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            // Standard output is read with a handler that drops each line, so its pipe is drained
            // and does not fill up.
            _stub.OutputDataReceived += (_, _) => { };
            _stub.BeginOutputReadLine();
            // Started once it signs in a user and has written its distribution groups.
            for (var i = 0; i < 100; i++, await Task.Delay(200))
            {
                // Up to 100 tries 200 ms apart, about 20 seconds, before giving up.
                try
                {
                    await Stub.GetAsync("/token/alice");
                    await using var connection = new NpgsqlConnection(ConnectionString);
                    await connection.OpenAsync();
                    if ((long)await new NpgsqlCommand("SELECT count(*) FROM access.\"DistributionGroups\"", connection).ExecuteScalarAsync() > 0) return;
                }
                catch (Exception e) when (e is HttpRequestException || e is PostgresException) { }
            }
            throw new Exception("The services stand-in did not start");
        }

        /// <summary>
        /// Connects to the postgres database instead, since a database cannot be dropped by a
        /// session connected to it, and WITH (FORCE) ends any other sessions still open on it.
        /// </summary>
        public static async Task RecreateDatabaseAsync(string connectionString)
        {
            var builder = new NpgsqlConnectionStringBuilder(connectionString);
            var name = builder.Database;
            builder.Database = "postgres";
            await using var connection = new NpgsqlConnection(builder.ConnectionString);
            await connection.OpenAsync();
            // The name is double-quoted, so PostgreSQL keeps its case instead of folding it to
            // lower case.
            foreach (var sql in new[] { $"DROP DATABASE IF EXISTS \"{name}\" WITH (FORCE)", $"CREATE DATABASE \"{name}\"" })
            {
                await using var command = new NpgsqlCommand(sql, connection);
                await command.ExecuteNonQueryAsync();
            }
        }

        /// <summary>An API client signed in with the stand-in's token for the user.</summary>
        public async Task<HttpClient> ClientFor(string user)
        {
            // Redirects are not followed, so a test sees a redirect status itself rather than the
            // page it points to.
            var client = Factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await Token(user));
            return client;
        }

        public async Task<string> Token(string user)
        {
            var body = await Stub.GetStringAsync($"/token/{user}");
            return body.TrimStart().StartsWith("{") ? (string)JObject.Parse(body)["token"] : body.Trim('"');
        }

        public async Task DisposeAsync()
        {
            if (_stub != null && !_stub.HasExited) _stub.Kill(true);
            if (Factory != null) await Factory.DisposeAsync();
        }
    }

    [CollectionDefinition("api")]
    public class ApiCollection : ICollectionFixture<ApiFixture> { }
}

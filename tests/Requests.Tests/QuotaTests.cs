/*
 * Drives the quota endpoints as the staff login alice through the shared API fixture. Each test
 * writes with api/Quota/update and then checks the result in one of three ways: through the users
 * listing, by reading the database in a fresh DI scope, or by the status codes alone. State
 * written here stays in the fixture's database for later tests.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Requests.Infrastructure;
using Requests.Infrastructure.Models.Enums;
using Xunit;
using static Requests.Tests.StandIn;

namespace Requests.Tests
{
    /// <summary>
    /// Every class in the "api" collection shares one ApiFixture instance, and xUnit does not run
    /// them in parallel with each other.
    /// </summary>
    [Collection("api")]
    public class QuotaTests
    {
        private readonly ApiFixture _api;

        public QuotaTests(ApiFixture api) => _api = api;

        [Fact]
        public async Task Staff_list_their_supervised_users_each_with_their_own_quota()
        {
            var client = await _api.ClientFor("alice");
            await client.PostAsJsonAsync("api/Quota/update", new { userId = Dan, quota = 4, frequency = 1 });

            // Keys rows by userId. ToDictionary throws on a repeated key, so the listing must hold
            // one row per supervised user.
            var users = JObject.Parse(await client.GetStringAsync("api/Quota/users"))["results"].ToDictionary(u => (Guid)u["userId"]);
            Assert.Equal((4, 1), ((int)users[Dan]["quota"], (int)users[Dan]["frequency"]));
            // A user with no quota row comes back with a JSON null quota, not zero.
            Assert.Equal(JTokenType.Null, users[Eve]["quota"].Type);
        }

        [Fact]
        public async Task Update_creates_then_updates_a_quota_and_one_without_frequency_gives_400()
        {
            var client = await _api.ClientFor("alice");
            Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("api/Quota/update", new { userId = Frank, quota = 3, frequency = 1 })).StatusCode);
            // Posting again for the same user must update the existing row, because Single below
            // throws if two rows exist.
            Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("api/Quota/update", new { userId = Frank, quota = 5, frequency = 0 })).StatusCode);
            using (var scope = _api.Factory.Services.CreateScope())
            {
                var quota = scope.ServiceProvider.GetRequiredService<RequestsContext>().RequestQuotas.Single(q => q.UserId == Frank);
                Assert.Equal(5, quota.Quota);
                // The frequency sent as 0 is stored as QuotaFrequency.Day.
                Assert.Equal(QuotaFrequency.Day, quota.Frequency);
            }

            Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("api/Quota/update", new { userId = Frank, quota = 2 })).StatusCode);
        }

        [Fact]
        public async Task Delete_removes_a_quota_and_a_user_without_one_gives_404()
        {
            var client = await _api.ClientFor("alice");
            // A fresh user id keeps this quota clear of the ones other tests set for seeded users.
            var user = Guid.NewGuid();
            await client.PostAsJsonAsync("api/Quota/update", new { userId = user, quota = 1, frequency = 2 });

            Assert.Equal(HttpStatusCode.OK, (await client.PostAsync($"api/Quota/delete?userId={user}", null)).StatusCode);
            // The second delete finds nothing, which shows the first one really removed the row.
            Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsync($"api/Quota/delete?userId={user}", null)).StatusCode);
        }
    }
}

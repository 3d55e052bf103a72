using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Requests.Tests.StandIn;

namespace Requests.Tests
{
    /// <summary>
    /// Being in the api collection, these tests run one after another against the single fixture
    /// and its database.
    /// </summary>
    [Collection("api")]
    public class AccessTimeTests
    {
        private readonly ApiFixture _api;

        public AccessTimeTests(ApiFixture api) => _api = api;

        /// <summary>A week from 08:00 to the given hour, closed all day on Sunday.</summary>
        private static object[] Week(int closeHour) => Enumerable.Range(0, 7).Select(day => new
        {
            accessTimeId = day,
            openSubmissionTime = new DateTime(2024, 1, 1, 8, 0, 0),
            closeSubmissionTime = new DateTime(2024, 1, 1, closeHour, 0, 0),
            isClosedAllDay = day == 0
        }).ToArray<object>();

        /// <summary>
        /// The list answer is a JSON array with one entry per location the caller may see, each
        /// holding an accessTimes array ordered by day.
        /// </summary>
        private static async Task<JArray> List(HttpClient client, Guid locationId) =>
            JArray.Parse(await client.GetStringAsync($"api/AccessTime/list?locationId={locationId}"));

        [Fact]
        public async Task Create_gives_the_location_its_week_and_a_second_create_gives_409()
        {
            // The first create for Southfield must answer 200, so no other test in the collection
            // may create times there before this one runs.
            var client = await _api.ClientFor("carol");
            var location = Southfield;
            Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync($"api/AccessTime/create?locationId={location}", Week(17))).StatusCode);
            Assert.Equal(HttpStatusCode.Conflict, (await client.PostAsJsonAsync($"api/AccessTime/create?locationId={location}", Week(17))).StatusCode);

            // Week sends day 0 first, so index 0 is the Sunday closed all day and index 1 is
            // Monday, closing at 17:00 as Week(17) asked.
            var week = (JArray)(await List(client, location)).Single()["accessTimes"];
            Assert.Equal(new[] { "SUNDAY", "MONDAY", "TUESDAY", "WEDNESDAY", "THURSDAY", "FRIDAY", "SATURDAY" }, week.Select(d => (string)d["name"]));
            Assert.True((bool)week[0]["isClosedAllDay"]);
            Assert.False((bool)week[1]["isClosedAllDay"]);
            Assert.Equal(new DateTime(2024, 1, 1, 17, 0, 0), (DateTime)week[1]["closeSubmissionTime"]);

            // Another location's staff neither read nor create its times.
            var alice = await _api.ClientFor("alice");
            // A location outside the caller's reach gives an empty list rather than 403, while
            // create for it is refused with 403.
            Assert.Empty(await List(alice, location));
            Assert.Equal(HttpStatusCode.Forbidden, (await alice.PostAsJsonAsync($"api/AccessTime/create?locationId={location}", Week(17))).StatusCode);
        }

        [Fact]
        public async Task Save_changes_the_times_and_a_location_without_them_gives_404()
        {
            var client = await _api.ClientFor("alice");
            // The status is not checked: if Northgate's week is still there from another test,
            // create answers 409 and the save below changes that week instead.
            await client.PostAsJsonAsync($"api/AccessTime/create?locationId={Northgate}", Week(17));
            Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync($"api/AccessTime/save?locationId={Northgate}", Week(12))).StatusCode);
            // Week(12) moves every closing time to 12:00, so each of the seven days must now read
            // hour 12.
            Assert.All((await List(client, Northgate)).Single()["accessTimes"], d => Assert.Equal(12, ((DateTime)d["closeSubmissionTime"]).Hour));
            Assert.Equal(HttpStatusCode.Forbidden, (await client.PutAsJsonAsync($"api/AccessTime/save?locationId={Southfield}", Week(12))).StatusCode);

            await client.DeleteAsync($"api/AccessTime/delete/{Northgate}");
            // With Northgate's times deleted, save answers 404 rather than creating them.
            Assert.Equal(HttpStatusCode.NotFound, (await client.PutAsJsonAsync($"api/AccessTime/save?locationId={Northgate}", Week(12))).StatusCode);
        }

        [Fact]
        public async Task Staff_list_all_their_locations_access_times_and_delete_removes_them()
        {
            var client = await _api.ClientFor("alice");
            await client.PostAsJsonAsync($"api/AccessTime/create?locationId={Northgate}", Week(17));
            Assert.Contains(JArray.Parse(await client.GetStringAsync("api/AccessTime/list/all")), l => (Guid)l["locationId"] == Northgate);

            Assert.Equal(HttpStatusCode.Forbidden, (await client.DeleteAsync($"api/AccessTime/delete/{Southfield}")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"api/AccessTime/delete/{Northgate}")).StatusCode);
            // The list is expected empty once Northgate's week is gone, so no other location this
            // caller staffs may hold times when this runs.
            Assert.Empty(JArray.Parse(await client.GetStringAsync("api/AccessTime/list/all")));
        }

        [Fact]
        public async Task Inmate_gets_todays_access_time_of_their_location()
        {
            var staff = await _api.ClientFor("bob");
            // The week is made by staff so that the inmate client, whose location the answer below
            // must name as WingA, has a time for today.
            await staff.PostAsJsonAsync($"api/AccessTime/create?locationId={WingA}", Week(17));

            var today = JObject.Parse(await (await _api.ClientFor("dan")).GetStringAsync("api/AccessTime/accesstimetoday"));
            // Week numbers its days 0 to 6 from Sunday, as DayOfWeek does, so on a Wednesday the
            // answer must be the entry with accessTimeId 3.
            Assert.Equal((int)DateTime.Now.DayOfWeek, (int)today["accessTimeId"]);
            Assert.Equal(WingA, (Guid)today["locationId"]);
        }
    }
}

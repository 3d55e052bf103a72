/*
 * Runs the requests API end to end: inmates create and list requests, and staff list, assign,
 * answer and change their status. Checks go through endpoint replies and, where needed, the
 * database or the stub's record of posted system messages. Post, Put and Get send and read JSON
 * built with JObject, and Create wraps the create call and returns the new id. NewSubcategory
 * inserts a fresh subcategory under the seeded Health category, shaped by the test, and
 * SeededSubcategory finds an existing one by name. Searching on the new subcategory's unique name
 * keeps requests left by other tests in the shared fixture out of the counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Requests.Infrastructure;
using Requests.Infrastructure.Entities;
using Requests.Infrastructure.Models.Enums;
using Xunit;
using static Requests.Tests.StandIn;

namespace Requests.Tests
{
    [Collection("api")]
    public class RequestTests
    {
        /// <summary>
        /// Held as strings so they can be compared with JSON text and placed in request bodies.
        /// </summary>
        private const string Northgate = "11111111-0000-0000-0000-000000000002", Southfield = "11111111-0000-0000-0000-000000000003";
        /// <summary>
        /// Inside this class these constants hide the same-named ids imported statically, so Dan
        /// here is a string, which the message check further down relies on.
        /// </summary>
        private const string Bob = "22222222-0000-0000-0000-000000000002", Dan = "33333333-0000-0000-0000-000000000001";
        private readonly ApiFixture _api;

        public RequestTests(ApiFixture api) => _api = api;

        [Fact]
        public async Task Inmate_creates_requests_with_answers_attachment_and_anonymously_within_quota_and_mandatory_fields()
        {
            var reason = new AdditionalField { Name = "Reason", FieldType = FieldType.Text, IsMandatory = true };
            var slot = new AdditionalField { Name = "Slot", FieldType = FieldType.SingleSelect, AdditionalFieldsOptions = new List<AdditionalFieldOption> { new() { OptionText = "Morning" }, new() { OptionText = "Evening" } } };
            // Allows one request per day, so dan's first request below uses up the quota.
            var (sub, _) = NewSubcategory(c => { c.EnableAttachment = true; c.Quota = 1; c.Frequency = QuotaFrequency.Day; c.AdditionalFields = new List<AdditionalField> { reason, slot }; });
            var dan = await _api.ClientFor("dan");
            // Option ids exist only after NewSubcategory has saved the options, so this read comes
            // after it.
            var evening = slot.AdditionalFieldsOptions.Last().Id;

            // A single-select answer is sent as the option's id, and the details return it as the
            // option text "Evening".
            var id = await Create(dan, sub, new JObject
            {
                ["fields"] = new JArray(new JObject { ["additionalFieldId"] = reason.Id, ["fieldValue"] = "Toothache" }, new JObject { ["additionalFieldId"] = slot.Id, ["fieldValue"] = evening.ToString() }),
                ["requestAttachments"] = new JArray(new JObject { ["fileId"] = "66666666-0000-0000-0000-000000000001", ["fileName"] = "attachment.txt", ["extension"] = ".txt" })
            });
            var details = await Get(dan, $"api/Requests/details/{id}");
            Assert.Equal("New", (string)details["status"]);
            Assert.Equal(new[] { "Evening", "Toothache" }, details["submissions"].Select(s => (string)s["answer"]).OrderBy(a => a));
            Assert.Equal("attachment.txt", (string)details["requestAttachments"][0]["fileName"]);

            // A missing mandatory answer is refused; an anonymous request counts against no quota; a second one of dan's does.
            var frank = await _api.ClientFor("frank");
            // The mandatory Reason answer is missing, so the request is refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await Post(frank, "api/Requests/create", new JObject { ["selectedSubCategory"] = sub, ["content"] = "x" })).StatusCode);
            var anonymous = await Create(dan, sub, new JObject { ["isAnonymous"] = true, ["fields"] = new JArray(new JObject { ["additionalFieldId"] = reason.Id, ["fieldValue"] = "Private" }) });
            var seen = await Get(await _api.ClientFor("alice"), $"api/Requests/details/{anonymous}");
            Assert.True((bool)seen["isAnonymous"]);
            Assert.Equal("Anonymous", (string)seen["createdBy"]["displayName"]);
            // Staff still see the location of an anonymous request.
            Assert.Equal(Northgate, (string)seen["locationId"]);
            var refused = await Post(dan, "api/Requests/create", new JObject { ["selectedSubCategory"] = sub, ["content"] = "again", ["fields"] = new JArray(new JObject { ["additionalFieldId"] = reason.Id, ["fieldValue"] = "x" }) });
            // A second non-anonymous request in the same day goes over the quota of 1 and gets
            // 409.
            Assert.Equal(HttpStatusCode.Conflict, refused.StatusCode);
        }

        [Fact]
        public async Task Staff_inmate_and_category_lists_filter_sort_and_page()
        {
            var (sub, name) = NewSubcategory(c => c.ProcessingDeadline = 4);
            var dan = await _api.ClientFor("dan");
            var first = await Create(dan, sub);
            var second = await Create(dan, sub);
            var alice = await _api.ClientFor("alice");

            // Searches by the unique subcategory name. The body is a JSON array of location ids
            // and defaults to Northgate alone.
            async Task<JObject> Staff(HttpClient client, string query, string body = "[\"" + Northgate + "\"]") =>
                JObject.Parse(await (await client.PostAsync($"api/Requests/list/staff?search={name}&{query}", new StringContent(body, Encoding.UTF8, "application/json"))).Content.ReadAsStringAsync());
            // totalCount counts every match while only one row is returned. Sorting by descending
            // FriendlyId puts the later request first.
            var page = await Staff(alice, "filter=All&sort=FriendlyId&direction=Descending&items=1&page=1&hasProcessingDeadline=true");
            Assert.Equal(2, (int)page["totalCount"]);
            Assert.Equal(second, (Guid)page["results"].Single()["requestId"]);
            Assert.Equal(4, (int)page["results"][0]["processingDeadline"]);
            Assert.Equal(first, (Guid)(await Staff(alice, "filter=New&sort=FriendlyId&direction=Ascending&items=1"))["results"].Single()["requestId"]);
            Assert.Equal(0, (int)(await Staff(alice, "filter=Closed"))["totalCount"]);
            Assert.Equal(0, (int)(await Staff(alice, "filter=All", $"[\"{Southfield}\"]"))["totalCount"]);
            // carol with an empty location list sees neither request.
            Assert.Equal(0, (int)(await Staff(await _api.ClientFor("carol"), "filter=All", "[]"))["totalCount"]);
            // A locations service that fails leaves the list without the top location's name.
            using var noLocations = _api.Factory.WithWebHostBuilder(b => b.ConfigureAppConfiguration(c => c.AddInMemoryCollection(new Dictionary<string, string> { ["AppSettings:LocationsUrl"] = ApiFixture.StubUrl + "/none" })));
            var failing = noLocations.CreateClient();
            // Reusing the Authorization header that ClientFor gave alice's client makes the new
            // host see the same user.
            failing.DefaultRequestHeaders.Authorization = alice.DefaultRequestHeaders.Authorization;
            // With an empty location array alice still finds both requests, unlike carol above.
            Assert.Equal(2, (int)(await Staff(failing, "filter=All", "[]"))["totalCount"]);

            var mine = await Get(dan, $"api/Requests/list/inmate?search={name}&sort=FriendlyId&direction=Ascending");
            Assert.Equal(new[] { first, second }, mine["results"].Select(r => (Guid)r["requestId"]));
            Assert.False((bool)mine["isExceededQuota"]);

            var inCategory = await Get(alice, $"api/Requests/{sub}/list");
            Assert.Equal(2, (int)inCategory["totalCount"]);
            Assert.Equal("Health", (string)inCategory["parent"]);
            // Inmates may not list a category's requests.
            Assert.Equal(HttpStatusCode.Forbidden, (await dan.GetAsync($"api/Requests/{sub}/list")).StatusCode);

            // An inmate at his own request quota (none allowed here, removed again after) is flagged in his list.
            using var scope = _api.Factory.Services.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<RequestsContext>();
            // A quota of 0 per month means gina is over it whatever she has sent.
            var quota = context.RequestQuotas.Add(new UserRequestQuota { UserId = Gina, Quota = 0, Frequency = QuotaFrequency.Month }).Entity;
            context.SaveChanges();
            try
            {
                Assert.True((bool)(await Get(await _api.ClientFor("gina"), "api/Requests/list/inmate"))["isExceededQuota"]);
            }
            finally
            {
                // Runs even when the assertion fails, so later tests using gina are not flagged.
                context.RequestQuotas.Remove(quota);
                context.SaveChanges();
            }
        }

        [Fact]
        public async Task Staff_and_the_inmate_who_made_it_read_the_details_with_workflow_and_deadline()
        {
            var (sub, _) = NewSubcategory(c =>
            {
                c.ProcessingDeadline = 3;
                // Step 1 goes to group D1, so that group holds the request first.
                c.RequestWorkflows = new List<RequestWorkflow> { new() { GroupId = D1, Step = 1, CreatedDate = DateTime.Now }, new() { GroupId = D2, Step = 2, CreatedDate = DateTime.Now } };
            });
            var id = await Create(await _api.ClientFor("dan"), sub);

            var details = await Get(await _api.ClientFor("alice"), $"api/Requests/details/{id}");
            Assert.True((bool)details["hasWorkflow"]);
            // alice is expected to belong to the step-1 group that holds the request.
            Assert.True((bool)details["isBelongToCurrentGroup"]);
            Assert.Equal(new[] { "Northgate requests team", "Southfield requests team" }, details["responseWorkflows"].Select(w => (string)w["groupName"]));
            Assert.Equal(new[] { true, false }, details["responseWorkflows"].Select(w => (bool)w["isCurrentStep"]));
            // A request created moments ago still has the whole 3-day deadline left.
            Assert.Equal(3, (int)details["processingTimeRemain"]);
            Assert.Equal("Dan Morris", (string)details["createdBy"]["displayName"]);

            Assert.Equal(id, (Guid)(await Get(await _api.ClientFor("dan"), $"api/Requests/details/{id}"))["requestId"]);
            foreach (var other in new[] { "eve", "carol" })
                Assert.Equal(HttpStatusCode.NotFound, (await (await _api.ClientFor(other)).GetAsync($"api/Requests/details/{id}")).StatusCode);
        }

        [Fact]
        public async Task Staff_assign_unassign_and_set_anonymity_and_confidentiality()
        {
            var id = await Create(await _api.ClientFor("dan"), SeededSubcategory("Course enrolment"));
            var alice = await _api.ClientFor("alice");

            // assignType 1 assigns to a person, and the request moves to "In Progress".
            Assert.Equal(HttpStatusCode.OK, (await Put(alice, $"api/Requests/{id}/assign", new JObject { ["assignType"] = 1, ["assignToId"] = Bob, ["note"] = "Please check" })).StatusCode);
            var details = await Get(alice, $"api/Requests/details/{id}");
            Assert.Equal("Bob Singh", (string)details["assignedTo"]["displayName"]);
            Assert.Equal("In Progress", (string)details["status"]);
            Assert.Equal("Please check", (string)details["staffAssignNotes"].Single()["note"]);

            // assignType 0 assigns to a group.
            Assert.Equal(HttpStatusCode.OK, (await Put(alice, $"api/Requests/{id}/assign", new JObject { ["assignType"] = 0, ["assignToId"] = D1, ["note"] = "Team job" })).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await Put(alice, $"api/Requests/{Guid.NewGuid()}/assign", new JObject { ["assignType"] = 0, ["assignToId"] = D1 })).StatusCode);
            details = await Get(alice, $"api/Requests/details/{id}");
            Assert.Equal("Northgate requests team", (string)details["assignedToGroupName"]);
            // The notes come newest first, so index 0 is the group assignment just made.
            Assert.Equal("Northgate requests team", (string)details["staffAssignNotes"][0]["assignToDisplayName"]);
            Assert.Equal(HttpStatusCode.OK, (await alice.GetAsync($"api/Requests/{id}/unassign")).StatusCode);
            // Unassigning again finds nothing assigned and gets 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await alice.GetAsync($"api/Requests/{id}/unassign")).StatusCode);

            // Both flags travel in the query string, and the empty JSON object only fills the
            // body.
            Assert.Equal(HttpStatusCode.OK, (await Put(alice, $"api/Requests/{id}/anonymity?isAnonymous=true", new JObject())).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await Put(alice, $"api/Requests/{id}/confidential?isConfidential=true", new JObject())).StatusCode);
            details = await Get(alice, $"api/Requests/details/{id}");
            Assert.True((bool)details["isAnonymous"] && (bool)details["isConfidential"] && (bool)details["isAssignedToNull"]);
            // Once the request is confidential and unassigned, its former assignee bob is expected
            // to get 404.
            Assert.Equal(HttpStatusCode.NotFound, (await (await _api.ClientFor("bob")).GetAsync($"api/Requests/details/{id}")).StatusCode);
        }

        [Fact]
        public async Task Staff_response_reaches_the_inmate_as_system_message_and_update()
        {
            var dan = await _api.ClientFor("dan");
            var id = await Create(dan, SeededSubcategory("Dental care"));
            var alice = await _api.ClientFor("alice");

            // An empty response body is refused.
            Assert.Equal(HttpStatusCode.BadRequest, (await Post(alice, $"api/Requests/{id}/response", new JObject { ["responseBody"] = "" })).StatusCode);
            var created = await Post(alice, $"api/Requests/{id}/response", new JObject { ["responseBody"] = "Booked for Monday", ["staffNote"] = "Internal" });
            // The endpoint returns the new response id as a bare JSON string.
            var responseId = JToken.Parse(await created.Content.ReadAsStringAsync()).ToObject<Guid>();

            var list = await Get(dan, $"api/Requests/response/{id}/list?viewByInmate=true");
            Assert.Equal("Booked for Monday", (string)list["results"].Single()["responseBody"]);
            // The inmate view leaves out the staff note.
            Assert.Null((string)list["results"][0]["staffNote"]);
            Assert.Equal("Alice Walker", (string)list["results"][0]["createdBy"]["displayName"]);
            Assert.Equal("Internal", (string)(await Get(alice, $"api/Requests/response/details/{responseId}"))["staffNote"]);
            // An inmate gets the inmate view whatever the flag says, and only of his own requests.
            Assert.Null((string)(await Get(dan, $"api/Requests/response/details/{responseId}?viewByInmate=false"))["staffNote"]);
            var eve = await _api.ClientFor("eve");
            Assert.Equal(HttpStatusCode.NotFound, (await eve.GetAsync($"api/Requests/response/details/{responseId}")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await eve.GetAsync($"api/Requests/response/{id}/list")).StatusCode);

            var friendlyId = (string)(await Get(dan, $"api/Requests/details/{id}"))["friendlyId"];
            // The stub records each system message the API posts.
            var messages = JArray.Parse(await _api.Stub.GetStringAsync("/stub/posted/system-messages"));
            // Body is a template. Parameters is a JSON-encoded array whose index 2 holds the
            // request's friendly id, and the only recipient is dan.
            Assert.Contains(messages, m => (string)m["Body"] == "Your request {2} ({1}) has a new response." && m["RecipientIds"].Single().ToString() == Dan
                && JArray.Parse((string)m["Parameters"])[2].ToString() == friendlyId);
            // items=100 keeps the request on the first page, since dan's requests pile up across
            // tests.
            Assert.True((bool)(await Get(dan, "api/Requests/list/inmate?items=100")).Value<JArray>("results").Single(r => (Guid)r["requestId"] == id)["hasUpdated"]);
        }

        [Fact]
        public async Task Statuses_list_and_status_history_is_created_and_read()
        {
            var alice = await _api.ClientFor("alice");
            // The status list is expected to hold six statuses.
            Assert.Equal(6, JArray.Parse(await alice.GetStringAsync("api/Requests/status/list")).Count);

            var id = await Create(await _api.ClientFor("dan"), SeededSubcategory("Library books"));
            var closed = new JObject { ["statusId"] = StatusHelper.StatusIdDict[StatusHelper.RequestStatus.Closed], ["statusComment"] = "Done" };
            Assert.Equal(HttpStatusCode.OK, (await Post(alice, $"api/StatusHistory/{id}/create", closed)).StatusCode);
            // Posting a status for an unknown request gives 404.
            Assert.Equal(HttpStatusCode.NotFound, (await Post(alice, $"api/StatusHistory/{Guid.NewGuid()}/create", closed)).StatusCode);

            var history = await Get(alice, $"api/StatusHistory/{id}/list?sort=Date&direction=Descending");
            // The two entries are the New entry from creation and the Closed entry just posted.
            Assert.Equal(2, (int)history["totalCount"]);
            var top = history["results"][0];
            Assert.Equal("Closed|Done|Alice Walker", $"{top["statusName"]}|{top["statusComment"]}|{top["createdBy"]["displayName"]}");
            // Sorted ascending, the first entry is the New one, made by the inmate who created the
            // request.
            Assert.Equal("Dan Morris", (string)(await Get(alice, $"api/StatusHistory/{id}/list?sort=Date&direction=Ascending"))["results"][0]["createdBy"]["displayName"]);
            Assert.True((bool)(await Get(alice, $"api/Requests/details/{id}"))["isClosed"]);
        }

        /// <summary>
        /// Changes the body it is given: it sets the subcategory, and adds default content only
        /// when the body has none. It asserts 200 and reads the reply as a bare JSON Guid.
        /// </summary>
        private async Task<Guid> Create(HttpClient client, Guid subcategoryId, JObject body = null)
        {
            body ??= new JObject();
            body["selectedSubCategory"] = subcategoryId;
            body["content"] ??= "Please help";
            var response = await Post(client, "api/Requests/create", body);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return JToken.Parse(await response.Content.ReadAsStringAsync()).ToObject<Guid>();
        }

        private static Task<HttpResponseMessage> Post(HttpClient client, string url, JObject body) => client.PostAsync(url, new StringContent(body.ToString(), Encoding.UTF8, "application/json"));

        private static Task<HttpResponseMessage> Put(HttpClient client, string url, JObject body) => client.PutAsync(url, new StringContent(body.ToString(), Encoding.UTF8, "application/json"));

        /// <summary>
        /// GetStringAsync throws on a non-success status, so this is used only for calls expected
        /// to succeed; status checks call GetAsync directly.
        /// </summary>
        private static async Task<JObject> Get(HttpClient client, string url) => JObject.Parse(await client.GetStringAsync(url));

        private Guid SeededSubcategory(string name)
        {
            using var scope = _api.Factory.Services.CreateScope();
            // First throws if no category has that name, so the name must match seeded data.
            return scope.ServiceProvider.GetRequiredService<RequestsContext>().Categories.First(c => c.Name == name).CategoryId;
        }

        /// <summary>
        /// A subcategory of the seeded Health category with a unique name, shaped by the test (fields, quota, workflow steps).
        /// </summary>
        private (Guid Id, string Name) NewSubcategory(Action<Category> shape)
        {
            using var scope = _api.Factory.Services.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<RequestsContext>();
            var subcategory = new Category
            {
                Name = "Test " + Guid.NewGuid().ToString("N")[..10], CreatedDate = DateTime.Now, IsSelectedAllInmate = true,
                ParentId = context.Categories.First(c => c.Name == "Health").CategoryId
            };
            // Runs before Add, so the fields, options and workflow steps the test attaches are
            // inserted along with the subcategory.
            shape(subcategory);
            context.Categories.Add(subcategory);
            context.SaveChanges();
            // CategoryId is not set above, so it is read after SaveChanges. The child ids the
            // tests read, such as a field's Id, are also filled in only after that save.
            return (subcategory.CategoryId, subcategory.Name);
        }
    }
}

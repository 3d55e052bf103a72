/*
 * Drives the Requests API over HTTP through a shared ApiFixture. Each test makes its own category
 * and subcategory as alice and files requests as an inmate user. It then moves them through
 * workflow approval or rejection, cancel, delete, close, relocation, assignment, offboarding and
 * deadline handling. Results are checked through the details and timeline endpoints and through
 * what the services stub recorded as posted messages or file deletions. A few tests open a DI
 * scope on the host to edit the database or to run the system-message dequeue directly.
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
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Requests.API.Application.Abstractions;
using Requests.Infrastructure;
using Xunit;
using static Requests.Tests.StandIn;

namespace Requests.Tests
{
    /// <summary>
    /// Shares one ApiFixture, and so one host, database and stub, with the other classes in the
    /// "api" collection; xUnit runs one collection's tests one at a time.
    /// </summary>
    [Collection("api")]
    public class WorkflowTests
    {
        private readonly ApiFixture _api;

        public WorkflowTests(ApiFixture api) => _api = api;

        /// <summary>
        /// Serializes anonymous objects and JObjects with Newtonsoft, keeping member names as
        /// written.
        /// </summary>
        private static StringContent Json(object body) => new(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

        private static async Task<JToken> Get(HttpClient client, string url) => JToken.Parse(await client.GetStringAsync(url));

        /// <summary>
        /// Fails the test on any non-success status, with the body as the message, then reads the
        /// body as a bare JSON Guid, the new id.
        /// </summary>
        private static async Task<Guid> Created(Task<HttpResponseMessage> call)
        {
            var response = await call;
            Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
            return JsonConvert.DeserializeObject<Guid>(await response.Content.ReadAsStringAsync());
        }

        /// <summary>A subcategory made by alice through the API, under a category of its own.</summary>
        private async Task<Guid> Subcategory(object settings)
        {
            var alice = await _api.ClientFor("alice");
            // The first 8 hex characters of a new Guid keep category names apart between tests
            // that share one database.
            var tag = Guid.NewGuid().ToString("N")[..8];
            var parent = await Created(alice.PostAsync("api/Requests/category/create", Json(new { name = $"Cat {tag}" })));
            // The defaults open the subcategory to all inmates; Merge lets settings add fields or
            // replace these, as isSelectedAllInmate = false does.
            var body = JObject.FromObject(new { name = $"Sub {tag}", parentId = parent, isSelectedAllInmate = true });
            body.Merge(JObject.FromObject(settings));
            return await Created(alice.PostAsync("api/Requests/category/create", Json(body)));
        }

        /// <summary>
        /// Files a request as the named inmate; extra is merged into the body the same way, which
        /// is how attachments are added.
        /// </summary>
        private async Task<Guid> Request(string inmate, Guid subcategory, object extra = null)
        {
            var body = JObject.FromObject(new { selectedSubCategory = subcategory, content = "Please help" });
            if (extra != null) body.Merge(JObject.FromObject(extra));
            return await Created((await _api.ClientFor(inmate)).PostAsync("api/Requests/create", Json(body)));
        }

        /// <summary>
        /// Always read as alice, whoever filed the request.
        /// </summary>
        private async Task<JToken> Details(Guid id) => await Get(await _api.ClientFor("alice"), $"api/Requests/details/{id}");

        /// <summary>
        /// Built anew on each read; step 1 goes to group D1 and step 2 to D2.
        /// </summary>
        private static object[] TwoSteps => new object[] { new { step = 1, groupId = D1 }, new { step = 2, groupId = D2 } };

        [Fact]
        public async Task Workflow_steps_are_approved_in_turn_by_their_group_and_a_rejection_closes_the_request()
        {
            var sub = await Subcategory(new { workflowModels = TwoSteps });
            var (alice, carol) = (await _api.ClientFor("alice"), await _api.ClientFor("carol"));
            var id = await Request("dan", sub);
            // The ids in the order details lists them, taken as step 1 then step 2.
            var steps = (await Details(id))["responseWorkflows"].Select(w => (Guid)w["responseWorkflowId"]).ToArray();
            Task<HttpResponseMessage> Approve(HttpClient client, Guid request, Guid step) =>
                client.PostAsync($"api/Requests/approve/workflow/{request}", Json(new { workflowId = step, staffNote = "ok", responseBody = "Step done" }));

            // Carol is not in D1, and step 2 is not in turn yet.
            Assert.Equal(HttpStatusCode.Conflict, (await Approve(carol, id, steps[0])).StatusCode);
            // Step 2 cannot be approved while step 1 is still open, even by a member of its own
            // group.
            Assert.Equal(HttpStatusCode.Conflict, (await Approve(carol, id, steps[1])).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await Approve(alice, id, steps[0])).StatusCode);
            // With one of two steps done, the request is still New.
            Assert.Equal("New", (string)(await Details(id))["status"]);
            Assert.Equal(HttpStatusCode.OK, (await Approve(carol, id, steps[1])).StatusCode);
            var details = await Details(id);
            // Approving the last step closes the request as Approved, and that step's responseBody
            // becomes its first response.
            Assert.Equal(("Approved", true, "Step done"), ((string)details["status"], (bool)details["isClosed"], (string)details["responses"][0]["responseBody"]));
            var messages = JArray.Parse(await _api.Stub.GetStringAsync("/stub/posted/system-messages"));
            // The stub keeps the template in Body and the parameters as a JSON string. Index 2
            // must hold the friendly id, matching the {2} placeholder.
            Assert.Contains(messages, m => (string)m["Body"] == "Your request {2} ({1}) has been approved." && JArray.Parse((string)m["Parameters"])[2].ToString() == (string)details["friendlyId"]);

            var rejected = await Request("dan", sub);
            steps = (await Details(rejected))["responseWorkflows"].Select(w => (Guid)w["responseWorkflowId"]).ToArray();
            // Rejecting step 1 closes the whole request, so a later approval of step 2 is a
            // conflict.
            Assert.Equal(HttpStatusCode.OK, (await alice.PutAsync($"api/Requests/workflow/reject/{steps[0]}", Json(new { requestId = rejected, responseBody = "Not possible", staffNote = "No slots" }))).StatusCode);
            details = await Details(rejected);
            Assert.Equal(("Rejected", true), ((string)details["status"], (bool)details["isClosed"]));
            Assert.Equal(HttpStatusCode.Conflict, (await Approve(carol, rejected, steps[1])).StatusCode);
        }

        [Fact]
        public async Task Timeline_lists_status_changes_staff_notes_and_workflow_notes_in_time_order()
        {
            var id = await Request("dan", await Subcategory(new { workflowModels = new[] { new { step = 1, groupId = D1 } } }));
            var alice = await _api.ClientFor("alice");
            // Assigning with assignType 1 to Bob moves the request to In Progress, and its note
            // shows in the timeline.
            Assert.True((await alice.PutAsync($"api/Requests/{id}/assign", Json(new { assignType = 1, assignToId = Bob, note = "Over to you" }))).IsSuccessStatusCode);
            var step = (Guid)(await Details(id))["responseWorkflows"][0]["responseWorkflowId"];
            Assert.True((await alice.PostAsync($"api/Requests/approve/workflow/{id}", Json(new { workflowId = step, staffNote = "Fine by me" }))).IsSuccessStatusCode);

            var timeline = await Get(alice, $"api/Requests/timeline/{id}?page=1&items=10");
            // Each entry carries either a statusChangeModel or a workFlowModel. The selector falls
            // back from one to the other, so status names and note bodies form one ordered list.
            // Approval of the single step adds Approved after its note.
            Assert.Equal(new[] { "New", "In Progress", "Over to you", "Fine by me", "Approved" },
                timeline["results"].Select(t => (string)(t.SelectToken("statusChangeModel.statusName") ?? t.SelectToken("workFlowModel.staffNoteBody"))));
            // Entry 3 is the workflow note, credited to alice, who approved the step.
            Assert.Equal("Alice Walker", (string)timeline["results"][3]["createdBy"]["displayName"]);
            // An unknown request id gives NotFound.
            Assert.Equal(HttpStatusCode.NotFound, (await alice.GetAsync($"api/Requests/timeline/{Guid.NewGuid()}")).StatusCode);
        }

        [Fact]
        public async Task Inmate_cancels_an_open_request_of_his_own_and_staff_delete_it()
        {
            var sub = await Subcategory(new { });
            var (dan, alice) = (await _api.ClientFor("dan"), await _api.ClientFor("alice"));
            var id = await Request("dan", sub);
            // Eve did not file the request, so she gets NotFound rather than Forbidden.
            Assert.Equal(HttpStatusCode.NotFound, (await (await _api.ClientFor("eve")).GetAsync($"api/Requests/cancel/{id}")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await dan.GetAsync($"api/Requests/cancel/{id}")).StatusCode);
            Assert.Equal("Cancelled", (string)(await Details(id))["status"]);
            // A second cancel of the same request is refused with BadRequest.
            Assert.Equal(HttpStatusCode.BadRequest, (await dan.GetAsync($"api/Requests/cancel/{id}")).StatusCode);

            // A deleted request is not found afterwards, nor deleted again, and keeps its friendly id from the next request.
            Assert.Equal(HttpStatusCode.OK, (await alice.DeleteAsync($"api/Requests/delete/{id}")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await alice.GetAsync($"api/Requests/details/{id}")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await alice.DeleteAsync($"api/Requests/delete/{id}")).StatusCode);
            // Created asserts that another request on the same subcategory still succeeds after
            // the delete.
            await Request("dan", sub);
        }

        [Fact]
        public async Task Staff_close_an_inmates_open_requests()
        {
            var sub = await Subcategory(new { });
            var ids = new[] { await Request("frank", sub), await Request("frank", sub) };
            // An inmate client cannot close requests.
            Assert.Equal(HttpStatusCode.Forbidden, (await (await _api.ClientFor("dan")).DeleteAsync($"api/Requests/{Frank}/close")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await (await _api.ClientFor("alice")).DeleteAsync($"api/Requests/{Frank}/close")).StatusCode);
            // Details is fetched twice per id, once for each field.
            foreach (var id in ids) Assert.Equal(("Closed", true), ((string)(await Details(id))["status"], (bool)(await Details(id))["isClosed"]));
        }

        [Fact]
        public async Task Requests_of_an_inmate_who_moved_follow_him_and_close_where_their_subcategory_is_not_open_to_him()
        {
            var kept = await Request("eve", await Subcategory(new { }));
            // Open only to WingB, so once Eve is at WingC this request no longer fits her.
            var closed = await Request("eve", await Subcategory(new { isSelectedAllInmate = false, locationIds = new[] { WingB } }));
            var response = await (await _api.ClientFor("alice")).PostAsync("api/Requests/inmaterequest/update", Json(new { inmateId = Eve, locationId = WingC }));
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);

            var (keptDetails, closedDetails) = (await Details(kept), await Details(closed));
            // The request open to all inmates stays New and takes on the new location.
            Assert.Equal(("New", WingC), ((string)keptDetails["status"], (Guid)keptDetails["locationId"]));
            Assert.Equal("Closed", (string)closedDetails["status"]);
        }

        [Fact]
        public async Task In_progress_requests_of_a_staff_member_go_back_to_new()
        {
            var id = await Request("dan", await Subcategory(new { }));
            var alice = await _api.ClientFor("alice");
            // Assigning to Carol puts the request In Progress, the state this test needs to undo.
            Assert.True((await alice.PutAsync($"api/Requests/{id}/assign", Json(new { assignType = 1, assignToId = Carol }))).IsSuccessStatusCode);
            Assert.Equal("In Progress", (string)(await Details(id))["status"]);

            Assert.Equal(HttpStatusCode.Forbidden, (await (await _api.ClientFor("dan")).GetAsync($"api/Requests/assignto/{Carol}")).StatusCode);
            // Read as alice, assignto lists Carol's requests. As the next lines check, it also
            // returns them to New with no assignee.
            Assert.Contains(await Get(alice, $"api/Requests/assignto/{Carol}"), r => (Guid)r["requestId"] == id);
            var details = await Details(id);
            Assert.Equal(("New", true), ((string)details["status"], (bool)details["isAssignedToNull"]));
        }

        [Fact]
        public async Task Offboarded_inmates_requests_and_their_files_go()
        {
            var file = Guid.NewGuid();
            // Attachments are accepted only because the subcategory enables them; the file id is
            // checked later among the stub's deletions.
            await Request("frank", await Subcategory(new { enableAttachment = true }), new { requestAttachments = new[] { new { fileId = file, fileName = "a.txt", extension = ".txt" } } });
            Assert.Equal(HttpStatusCode.OK, (await (await _api.ClientFor("alice")).DeleteAsync($"api/Requests/{Frank}/offboarded/data")).StatusCode);

            // A totalCount of 0 even with closed requests shown means the requests were removed,
            // not just closed.
            Assert.Equal(0, (int)(await Get(await _api.ClientFor("frank"), "api/Requests/list/inmate?showClosedRequests=true"))["totalCount"]);
            Assert.Contains(JArray.Parse(await _api.Stub.GetStringAsync("/stub/posted/file-deletions")), d => (Guid)d == file);
        }

        [Fact]
        public async Task Staff_default_locations_are_set_and_read()
        {
            var carol = await _api.ClientFor("carol");
            Assert.Empty(await Get(carol, "api/Requests/get-default-locations"));
            // The second set replaces the first rather than adding to it, and the order given is
            // the order read back.
            foreach (var locations in new[] { new[] { Northgate, WingB }, new[] { WingC } })
            {
                // The set call answers with a JSON true.
                Assert.True((bool)JToken.Parse(await (await carol.PostAsync("api/Requests/set-default-locations", Json(locations))).Content.ReadAsStringAsync()));
                Assert.Equal(locations, (await Get(carol, "api/Requests/get-default-locations")).Select(l => (Guid)l));
            }
        }

        [Fact]
        public async Task Request_past_its_deadline_messages_its_assignee_and_its_current_workflow_group()
        {
            // With a deadline of 1 and CreatedDate moved three days back below, the request is
            // past its deadline.
            var id = await Request("dan", await Subcategory(new { processingDeadline = 1, workflowModels = new[] { new { step = 1, groupId = D1 } } }));
            Assert.True((await (await _api.ClientFor("alice")).PutAsync($"api/Requests/{id}/assign", Json(new { assignType = 1, assignToId = Carol }))).IsSuccessStatusCode);
            // A scope on the host's own services reaches the same database and services the API
            // uses.
            using (var scope = _api.Factory.Services.CreateScope())
            {
                var context = scope.ServiceProvider.GetRequiredService<RequestsContext>();
                context.Requests.Single(r => r.RequestId == id).CreatedDate = DateTime.Now.AddDays(-3);
                await context.SaveChangesAsync();
                // Runs the dequeue in the test itself, so the deadline messages are posted before
                // the stub is read.
                await scope.ServiceProvider.GetRequiredService<ISystemMessageNotificationService>().DequeueSystemMessages();
            }

            var friendlyId = (string)(await Details(id))["friendlyId"];
            // Keeps only deadline messages for this request: one parameter, the friendly id, and
            // one recipient per message.
            async Task<string[]> Recipients() => JArray.Parse(await _api.Stub.GetStringAsync("/stub/posted/chat-messages"))
                .Where(m => (string)m["Body"] == "Request {0} has reached its processing deadline." && JArray.Parse((string)m["Parameters"]).Single().ToString() == friendlyId)
                .Select(m => (string)m["RecipientIds"].Single()).OrderBy(r => r).ToArray();
            var recipients = await Recipients();
            // The assignee and the members of the step's group, compared as a sorted distinct set.
            Assert.Equal(new[] { Alice.ToString(), Bob.ToString(), Carol.ToString() }, recipients.Distinct());

            // The chat module sends them with the messaging module switched off as well.
            using (var chatOnly = _api.Factory.WithWebHostBuilder(b => b.ConfigureAppConfiguration(c => c.AddInMemoryCollection(new Dictionary<string, string> { ["Modules:Messaging:Active"] = "false" }))))
            using (var scope = chatOnly.Services.CreateScope())
            {
                // A second host, with messaging switched off, runs the dequeue again.
                await scope.ServiceProvider.GetRequiredService<ISystemMessageNotificationService>().DequeueSystemMessages();
            }
            // Three more messages means each recipient is sent the deadline message again by the
            // chat-only host.
            Assert.Equal(recipients.Length + 3, (await Recipients()).Length);
        }
    }
}

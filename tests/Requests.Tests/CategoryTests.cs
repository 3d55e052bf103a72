/*
 * Drives the category endpoints of the Requests controller end to end through signed-in clients.
 * It covers creating categories and subcategories with settings, reading them back, listing with
 * search, sort and paging, editing, deleting, workflow steps, inmate visibility, quota checks and
 * news links. Helpers build JSON bodies with Newtonsoft and merge optional settings into the name
 * and parent. Requests are written straight into the database so that status-dependent rules such
 * as delete conflicts, copy-on-edit and quotas can be reached. A short random tag in category
 * names lets searches match only the current test's rows in the shared database.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Requests.Infrastructure;
using Requests.Infrastructure.Abstractions;
using Requests.Infrastructure.Entities;
using Xunit;
using static Requests.Tests.StandIn;

namespace Requests.Tests
{
    /// <summary>
    /// Runs in the shared API collection, so the server, database and seeded users persist across
    /// these tests and the other classes in that collection.
    /// </summary>
    [Collection("api")]
    public class CategoryTests
    {
        /// <summary>
        /// Open is the first of the statuses counted as open, and Closed is looked up by its enum
        /// key; requests added with these drive the delete-conflict, copy-on-edit and quota rules.
        /// </summary>
        private static readonly Guid Open = StatusHelper.OpenStatusIds[0], Closed = StatusHelper.StatusIdDict[StatusHelper.RequestStatus.Closed];
        private readonly ApiFixture _api;
        /// <summary>
        /// Eight hex characters from a new Guid; xUnit builds a new instance for each test, so
        /// every test gets its own tag.
        /// </summary>
        private readonly string _tag = Guid.NewGuid().ToString("N")[..8];

        public CategoryTests(ApiFixture api) => _api = api;

        private static StringContent Json(object body) => new(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

        private static async Task<JToken> Get(HttpClient client, string url) => JToken.Parse(await client.GetStringAsync(url));

        /// <summary>
        /// Starts from { name, parentId } and merges the settings object over it, so settings can
        /// add any other property of the create model. A null parentId is sent as JSON null and
        /// creates a top-level category.
        /// </summary>
        private static async Task<HttpResponseMessage> Post(HttpClient client, string name, Guid? parentId, object settings = null)
        {
            var body = JObject.FromObject(new { name, parentId });
            if (settings != null) body.Merge(JObject.FromObject(settings));
            return await client.PostAsync("api/Requests/category/create", Json(body));
        }

        /// <summary>
        /// Fails the test with the response body as the message when creation is refused; otherwise
        /// it reads the new id from the JSON body.
        /// </summary>
        private static async Task<Guid> Create(HttpClient client, string name, Guid? parentId = null, object settings = null)
        {
            var response = await Post(client, name, parentId, settings);
            Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
            return JsonConvert.DeserializeObject<Guid>(await response.Content.ReadAsStringAsync());
        }

        /// <summary>The request-creating code is not part of these jobs, so a request goes straight into the database.</summary>
        private async Task AddRequest(Guid categoryId, Guid createdBy, Guid statusId)
        {
            // A scope of its own gives a fresh context that is disposed once the row is saved, so
            // nothing stays tracked between calls.
            using var scope = _api.Factory.Services.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<RequestsContext>();
            // The next friendly id, as CreateRequest gives it.
            var friendlyId = await scope.ServiceProvider.GetRequiredService<IRequestsRepository>().GetMaxFriendlyIdAsync() + 1;
            // CreatedDate is the current time, so the request falls inside any current quota
            // window.
            context.Requests.Add(new Request { FriendlyId = friendlyId, CategoryId = categoryId, CreatedBy = createdBy, CreatedDate = DateTime.Now, CurrentStatusId = statusId, Body = "Test request" });
            await context.SaveChangesAsync();
        }

        [Fact]
        public async Task Staff_creates_a_subcategory_whose_details_and_fields_read_back()
        {
            var client = await _api.ClientFor("alice");
            var parent = await Create(client, $"Cat {_tag}");
            // The subcategory is limited to one location, one group and one user, with a quota of
            // 2, a processing deadline of 5 and a single workflow step. The "Other" option of the
            // Size field opens a nested field with its own two options.
            var sub = await Create(client, $"Sub {_tag}", parent, new
            {
                locationIds = new[] { Northgate }, groupIds = new[] { WingAInmates }, userIds = new[] { Dan }, quota = 2, frequency = 0, processingDeadline = 5,
                workflowModels = new[] { new { step = 1, groupId = D2 } },
                additionalFields = new object[]
                {
                    new { name = "Details", fieldType = 0, isMandatory = true, fieldCharacterLimit = 200 },
                    new { name = "Size", fieldType = 4, additionalFieldOptionModels = new object[] { new { optionText = "S" }, new { optionText = "Other", hasLogicBranch = true,
                        logicBranchField = new { name = "Which", fieldType = 5, additionalFieldOptionModels = new[] { new { optionText = "XL" }, new { optionText = "XXL" } } } } } },
                    new { name = "Days", fieldType = 5, additionalFieldOptionModels = new[] { new { optionText = "Mon" }, new { optionText = "Tue" } } }
                }
            });

            // Ids come back resolved to display text: the location as its full path, then the
            // group, user, workflow group and creator names.
            var details = await Get(client, $"api/Requests/subcategory/{sub}");
            Assert.Equal(new[] { "National Estate > HMP Northgate", "Wing A inmates", "Dan Morris", "Southfield requests team", "Alice Walker" },
                new[] { details["locationStrings"][0], details["groupStrings"][0], details["userStrings"][0], details["categoryWorkflows"][0]["groupName"], details["createdBy"] }.Select(t => (string)t));
            Assert.Equal((2, 5, parent), ((int)details["quota"], (int)details["processingDeadline"], (Guid)details["parentId"]));

            var fields = (JArray)await Get(client, $"api/Requests/subcategory/{sub}/additionalfields");
            // Names are sorted before comparing, because the order the endpoint returns them in is
            // not part of what is checked.
            Assert.Equal(new[] { "Days", "Details", "Size" }, fields.Select(f => (string)f["name"]).OrderBy(n => n));
            // The nested branch field and its two options must survive on both the fields endpoint
            // and the details payload.
            foreach (var list in new[] { fields, details["additionalFields"] })
            {
                var branch = list.Single(f => (string)f["name"] == "Size")["additionalFieldOptionModels"].Single(o => (bool)o["hasLogicBranch"])["logicBranchField"];
                Assert.Equal(new[] { "XL", "XXL" }, branch["additionalFieldOptionModels"].Select(o => (string)o["optionText"]).OrderBy(t => t));
            }

            // A parent id that names no category gives 404, and an option flagged with a logic
            // branch but carrying no branch field gives 400.
            Assert.Equal(HttpStatusCode.NotFound, (await Post(client, "Orphan", Guid.NewGuid())).StatusCode);
            var branchless = new { additionalFields = new[] { new { name = "Pick", fieldType = 4, additionalFieldOptionModels = new[] { new { optionText = "A", hasLogicBranch = true } } } } };
            Assert.Equal(HttpStatusCode.BadRequest, (await Post(client, "Branchless", parent, branchless)).StatusCode);
        }

        [Fact]
        public async Task Category_subcategory_and_validation_by_id_and_unknown_ids_give_404()
        {
            var client = await _api.ClientFor("alice");
            // Quota 3 with frequency 1 makes hasQuota true, and the expired child still counts
            // toward noOfSubcategories.
            var parent = await Create(client, $"Cat {_tag}", null, new { quota = 3, frequency = 1 });
            var expired = await Create(client, $"Old {_tag}", parent, new { expiryDate = DateTime.Now.AddDays(-1) });

            var category = await Get(client, $"api/Requests/category/{parent}");
            Assert.Equal(($"Cat {_tag}", 1, true), ((string)category["name"], (int)category["noOfSubcategories"], (bool)category["hasQuota"]));
            var validation = await Get(client, $"api/Requests/validate/{expired}");
            // An expiry date in the past sets isExpiry on the validation view, while isDeleted
            // stays false.
            Assert.Equal((false, true), ((bool)validation["isDeleted"], (bool)validation["isExpiry"]));
            // Asking the subcategory route for a top-level category is answered as a conflict, not
            // as a miss.
            Assert.Equal(HttpStatusCode.Conflict, (await client.GetAsync($"api/Requests/subcategory/{parent}")).StatusCode);

            // Random ids are unknown to each of the three lookup routes.
            foreach (var route in new[] { "category", "subcategory", "validate" })
                Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"api/Requests/{route}/{Guid.NewGuid()}")).StatusCode);
        }

        [Fact]
        public async Task Categories_list_is_searched_sorted_paged_and_hides_confidential_ones_without_the_permission()
        {
            var alice = await _api.ClientFor("alice");
            // b gets the highest quota and two children, a gets a lower quota, and c gets no quota
            // but is confidential, so each sort gives a different order.
            var b = await Create(alice, $"{_tag} b", null, new { quota = 9, frequency = 1 });
            await Create(alice, $"{_tag} a", null, new { quota = 2, frequency = 1 });
            await Create(alice, $"{_tag} c", null, new { isConfidential = true });
            await Create(alice, "One", b);
            await Create(alice, "Two", b);

            // The search term is the tag in upper case, so matching ignores case, and this staff
            // client sees all three categories, including the confidential one.
            var list = await Get(alice, $"api/Requests/category/list?search={_tag.ToUpper()}&sort=NoOfSubcategories&direction=Descending");
            Assert.Equal((3, b, 2), ((int)list["totalCount"], (Guid)list["results"][0]["categoryId"], (int)list["results"][0]["noOfSubcategories"]));
            foreach (var (direction, order) in new[] { ("Ascending", "c a b"), ("Descending", "b a c") })
                Assert.Equal(order, string.Join(" ", (await Get(alice, $"api/Requests/category/list?search={_tag}&sort=CategoryQuota&direction={direction}"))["results"].Select(c => ((string)c["name"])[9..])));

            // The second staff client does not see the confidential category, so only a and b
            // count. At one item per page sorted by name, page 2 holds b.
            var page = await Get(await _api.ClientFor("bob"), $"api/Requests/category/list?search={_tag}&sort=CategoryName&items=1&page=2");
            Assert.Equal((2, 2, $"{_tag} b"), ((int)page["totalCount"], (int)page["totalPages"], (string)page["results"].Single()["name"]));
        }

        [Fact]
        public async Task Subcategories_list_filters_by_status_and_the_unexpired_list_leaves_expired_ones_out()
        {
            var client = await _api.ClientFor("alice");
            var parent = await Create(client, $"Cat {_tag}");
            await Create(client, "x1", parent);
            await Create(client, "x2", parent);
            // x3 expired yesterday, so it shows up only when the status filter asks for expired
            // ones.
            await Create(client, "x3", parent, new { expiryDate = DateTime.Now.AddDays(-1) });

            Names(await Get(client, $"api/Requests/category/{parent}/list?status=Expired"), "x3");
            // Without a status filter the expired x3 is left out, and the rest sort by name in
            // descending order.
            Names(await Get(client, $"api/Requests/category/{parent}/list?sort=CategoryName&direction=Descending"), "x2", "x1");
            // Upper-case X1 still matches x1.
            Names(await Get(client, $"api/Requests/category/{parent}/list?search=X1"), "x1");
            Assert.Equal(new[] { "x1", "x2" }, (await Get(client, $"api/Requests/subcategories/{parent}")).Select(c => (string)c["name"]).OrderBy(n => n));
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"api/Requests/category/{Guid.NewGuid()}/list")).StatusCode);

            // Compares the names in the order returned, so each call also checks sorting.
            static void Names(JToken page, params string[] names) => Assert.Equal(names, page["results"].Select(c => (string)c["name"]));
        }

        [Fact]
        public async Task Editing_a_subcategory_with_requests_keeps_it_deleted_and_moves_the_change_to_a_copy()
        {
            var client = await _api.ClientFor("alice");
            var parent = await Create(client, $"Cat {_tag}");
            var sub = await Create(client, "Sub", parent, new
            {
                locationIds = new[] { Northgate }, workflowModels = new[] { new { step = 1, groupId = D2 } },
                additionalFields = new[] { new { name = "Pick", fieldType = 4, additionalFieldOptionModels = new[] { new { optionText = "A", hasLogicBranch = true, logicBranchField = new { name = "Why", fieldType = 0 } } } } }
            });

            // The top-level category is edited in place, and its isAnonymous flag reads back as
            // set.
            Assert.True((await client.PutAsync($"api/Requests/category/edit/{parent}", Json(new { name = $"Renamed {_tag}", isAnonymous = true }))).IsSuccessStatusCode);
            Assert.True((bool)(await Get(client, $"api/Requests/category/{parent}"))["isAnonymous"]);

            // Returns the id the edit answers with, which is either the subcategory's own id or
            // the id of a copy.
            async Task<Guid> Edit(object body) => JsonConvert.DeserializeObject<Guid>(await (await client.PutAsync($"api/Requests/subcategory/edit/{sub}", Json(body))).Content.ReadAsStringAsync());
            // With no requests yet, the edit happens in place: the id stays, the location becomes
            // the new location's path, and the field list is replaced by the single new field.
            Assert.Equal(sub, await Edit(new { name = "Sub 2", locationIds = new[] { WingB }, additionalFields = new[] { new { name = "Note", fieldType = 0 } } }));
            var details = await Get(client, $"api/Requests/subcategory/{sub}");
            Assert.Equal(("Sub 2", "National Estate > HMP Northgate > Wing B", 1), ((string)details["name"], (string)details["locationStrings"].Single(), details["additionalFields"].Count()));

            // Once any request exists, even a closed one, editing marks the original as deleted
            // and applies the change to a new copy. The copy keeps the same parent and the
            // workflow step.
            await AddRequest(sub, Dan, Closed);
            var copy = await Edit(new { name = "Sub 3" });
            Assert.NotEqual(sub, copy);
            Assert.True((bool)(await Get(client, $"api/Requests/validate/{sub}"))["isDeleted"]);
            details = await Get(client, $"api/Requests/subcategory/{copy}");
            Assert.Equal(("Sub 3", parent, "Southfield requests team"), ((string)details["name"], (Guid)details["parentId"], (string)details["categoryWorkflows"].Single()["groupName"]));

            // A random subcategory id gives 404 on edit.
            Assert.Equal(HttpStatusCode.NotFound, (await client.PutAsync($"api/Requests/subcategory/edit/{Guid.NewGuid()}", Json(new { name = "X" }))).StatusCode);
        }

        [Fact]
        public async Task Deleting_a_category_with_open_requests_gives_409_otherwise_it_and_its_subcategories_go()
        {
            var client = await _api.ClientFor("alice");
            var busy = await Create(client, $"Busy {_tag}");
            // An open request under a child subcategory blocks deleting the parent, which answers
            // 409.
            await AddRequest(await Create(client, "Sub", busy), Dan, Open);
            Assert.Equal(HttpStatusCode.Conflict, (await client.DeleteAsync($"api/Requests/category/delete/{busy}")).StatusCode);

            var done = await Create(client, $"Done {_tag}");
            var sub = await Create(client, "Sub", done);
            // A request that is only closed does not block deletion.
            await AddRequest(sub, Dan, Closed);
            Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"api/Requests/category/delete/{done}")).StatusCode);
            // After deletion the category is gone from lookups, but its subcategory is still
            // readable through validate with isDeleted set, and a second delete finds nothing.
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"api/Requests/category/{done}")).StatusCode);
            Assert.True((bool)(await Get(client, $"api/Requests/validate/{sub}"))["isDeleted"]);
            Assert.Equal(HttpStatusCode.NotFound, (await client.DeleteAsync($"api/Requests/category/delete/{done}")).StatusCode);
        }

        [Fact]
        public async Task Workflow_steps_are_replaced_and_deleted_and_their_group_is_in_a_workflow_meanwhile()
        {
            var client = await _api.ClientFor("alice");
            var sub = await Create(client, "Sub", await Create(client, $"Cat {_tag}"));
            // A random group id that no workflow uses yet, so isinworkflow starts false.
            var group = Guid.NewGuid();
            async Task<bool> InWorkflow() => (bool)await Get(client, $"api/Requests/category/{group}/isinworkflow");

            Assert.False(await InWorkflow());
            // The PUT body is the full list of steps for the subcategory, here two steps.
            Assert.True((await client.PutAsync($"api/Requests/subcategory/edit/workflow/{sub}", Json(new[] { new { step = 1, groupId = group }, new { step = 2, groupId = D2 } }))).IsSuccessStatusCode);
            Assert.True(await InWorkflow());
            Assert.Equal(2, (await Get(client, $"api/Requests/subcategory/{sub}"))["categoryWorkflows"].Count());

            // Deleting the workflow clears every step, so the group is no longer in any workflow.
            Assert.True((await client.DeleteAsync($"api/Requests/subcategory/delete/workflow/{sub}")).IsSuccessStatusCode);
            Assert.False(await InWorkflow());
            Assert.Empty((await Get(client, $"api/Requests/subcategory/{sub}"))["categoryWorkflows"]);
            // A random subcategory id gives 404 when editing its workflow.
            Assert.Equal(HttpStatusCode.NotFound, (await client.PutAsync($"api/Requests/subcategory/edit/workflow/{Guid.NewGuid()}", Json(new object[0]))).StatusCode);
        }

        [Fact]
        public async Task Inmates_see_the_subcategories_of_their_location_groups_and_person()
        {
            var alice = await _api.ClientFor("alice");
            var parent = await Create(alice, $"Open {_tag}");
            // Four subcategories each reach inmates by a different rule: by location, by group, by
            // person, and one for all inmates that has already expired.
            await Create(alice, "location", parent, new { locationIds = new[] { WingB } });
            await Create(alice, "group", parent, new { groupIds = new[] { WingAInmates } });
            await Create(alice, "person", parent, new { userIds = new[] { Frank } });
            await Create(alice, "expired", parent, new { isSelectedAllInmate = true, expiryDate = DateTime.Now.AddDays(-1) });
            // This category's only subcategory is for one person, so an inmate outside it does not
            // get the category itself.
            var hidden = await Create(alice, $"Hidden {_tag}");
            await Create(alice, "person", hidden, new { userIds = new[] { Frank } });

            var dan = await _api.ClientFor("dan");
            var categories = (await Get(dan, "api/Requests/inmate/category/list")).Select(c => (Guid)c["categoryId"]).ToList();
            Assert.Contains(parent, categories);
            Assert.DoesNotContain(hidden, categories);
            // Each inmate client sees only the subcategories that match it by location, group or
            // person. The expired all-inmates subcategory appears for none of them.
            foreach (var (user, names) in new[] { ("dan", "group"), ("eve", "location"), ("frank", "group person") })
                Assert.Equal(names, string.Join(" ", (await Get(await _api.ClientFor(user), $"api/Requests/inmate/subcategory/{parent}")).Select(c => (string)c["name"]).OrderBy(n => n)));
        }

        [Fact]
        public async Task Quota_is_exceeded_once_the_inmates_requests_in_the_window_reach_it()
        {
            // Open to all inmates, with a quota of 2 and frequency 0.
            var sub = await Create(await _api.ClientFor("alice"), "Limited", await Create(await _api.ClientFor("alice"), $"Cat {_tag}"), new { isSelectedAllInmate = true, quota = 2, frequency = 0 });
            var dan = await _api.ClientFor("dan");
            async Task<bool> Exceeded(HttpClient client) => (bool)await Get(client, $"api/Requests/check/quota/exceed?categoryId={sub}");

            // One request leaves the inmate under the quota. A second one, though closed, reaches
            // it, so closed requests count too.
            await AddRequest(sub, Dan, Open);
            Assert.False(await Exceeded(dan));
            await AddRequest(sub, Dan, Closed);
            Assert.True(await Exceeded(dan));
            // Counting is per inmate, so another inmate is still under the quota.
            Assert.False(await Exceeded(await _api.ClientFor("frank")));
            // An unknown category id gives 404.
            Assert.Equal(HttpStatusCode.NotFound, (await dan.GetAsync($"api/Requests/check/quota/exceed?categoryId={Guid.NewGuid()}")).StatusCode);
        }

        [Fact]
        public async Task Subcategories_are_news_linkable_entities_and_an_inmate_gets_only_those_he_may_see()
        {
            var alice = await _api.ClientFor("alice");
            var parent = await Create(alice, $"News{_tag}");
            var visible = await Create(alice, "Visible", parent, new { groupIds = new[] { WingAInmates } });
            var other = await Create(alice, "Other", parent, new { userIds = new[] { Frank } });

            // The keyword matches the tag regardless of case, and each entity is named as parent -
            // subcategory, returned in name order.
            var all = await (await alice.PostAsync("api/Requests/getentitieslinkwithnews", Json(new { keyword = $"NEWS{_tag}" }))).Content.ReadAsStringAsync();
            Assert.Equal(new[] { $"News{_tag} - Other", $"News{_tag} - Visible" }, JObject.Parse(all)["results"].Select(e => (string)e["name"]));
            // With one item per page, the second page holds Visible with its group id, while
            // totalCount still reports both entities.
            var page = JObject.Parse(await (await alice.PostAsync("api/Requests/getentitieslinkwithnews", Json(new { keyword = $"news{_tag}", page = 2, items = 1 }))).Content.ReadAsStringAsync());
            Assert.Equal((visible, WingAInmates, 2), ((Guid)page["results"].Single()["id"], (Guid)page["results"].Single()["groupIds"].Single(), (int)page["totalCount"]));

            var entity = await Get(alice, $"api/Requests/entitylinkwithnews/{visible}");
            Assert.Equal(($"News{_tag} - Visible", parent), ((string)entity["name"], (Guid)entity["category"]));
            Assert.Equal(HttpStatusCode.NotFound, (await alice.GetAsync($"api/Requests/entitylinkwithnews/{Guid.NewGuid()}")).StatusCode);

            // Given a list of ids, the inmate endpoint returns only the ones the inmate may see:
            // Visible through its group, and not Other, which is for another person.
            var forDan = await (await (await _api.ClientFor("dan")).PostAsync("api/Requests/entitieslinkwithnews", Json(new[] { visible, other }))).Content.ReadAsStringAsync();
            Assert.Equal(visible, (Guid)JArray.Parse(forDan).Single()["id"]);
        }
    }
}

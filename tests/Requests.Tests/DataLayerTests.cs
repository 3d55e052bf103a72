/*
 * Tests the repository and query layer directly against a PostgreSQL database built by a class
 * fixture. The database holds the schema from the model, the API's own seed data, and an
 * access.DistributionGroups table with one named group. Each test writes its rows through a
 * short-lived context, then reads through a RequestsRepository that combines a per-test context
 * with the fixture's RequestQueries. Fresh Guids for users and locations keep tests apart,
 * although they share the database and its seeded categories. Expected orders follow from the
 * hours given to each row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging.Abstractions;
using Requests.Infrastructure;
using Requests.Infrastructure.Encryption;
using Requests.Infrastructure.Entities;
using Requests.Infrastructure.Models;
using Requests.Infrastructure.Models.Enums;
using Requests.Infrastructure.Queries;
using Requests.Infrastructure.Repository;
using Xunit;
using static Requests.Infrastructure.Entities.StatusHelper;
using static Requests.Infrastructure.Models.Enums.WorkflowStatus;

namespace Requests.Tests
{
    /// <summary>The data layer on a database of its own, made and seeded as at the API's start, with the
    /// distribution group table that the services stand-in would write.</summary>
    public class DataLayerFixture : IAsyncLifetime
    {
        public const string ConnectionString = "Host=localhost;Database=requests_tests_data;Username=postgres;Password=postgres";
        /// <summary>
        /// Id of the only distribution group row; tests assign it to requests and expect its name
        /// back as the assignee.
        /// </summary>
        public static readonly Guid DistGroupId = Guid.NewGuid();
        /// <summary>
        /// The context and RequestQueries are both given this same encryptor.
        /// </summary>
        private readonly IEncryptor _encryptor = new AesEncryptor("requests-data-key-for-this-machine");
        public RequestQueries Queries { get; private set; }
        public Dictionary<string, Category> Subcategories { get; private set; }

        /// <summary>
        /// Each call opens a new context, which the caller owns and disposes.
        /// </summary>
        public RequestsContext Context() => new(new DbContextOptionsBuilder<RequestsContext>().UseNpgsql(ConnectionString).Options, _encryptor);

        /// <summary>
        /// The seeder gets a hosting environment whose only set value is the content root, five
        /// levels up from the test output, in the API project folder.
        /// </summary>
        public Task SeedAsync(RequestsContext context) => new RequestsContextSeed().SeedAsync(context,
            new Env { ContentRootPath = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../001_RequestsAPIApplication")) });

        public async Task InitializeAsync()
        {
            // Set before the first Npgsql connection so that DateTime values such as
            // DateTime.Today and DateTime.Now are written with the legacy timestamp mapping.
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
            // ApiFixture's helper runs first on this connection string, then EnsureCreatedAsync
            // builds the tables from the model.
            await ApiFixture.RecreateDatabaseAsync(ConnectionString);
            await using var context = Context();
            await context.Database.EnsureCreatedAsync();
            await SeedAsync(context);
            // The access schema is not part of the model, so its table is made by hand with just
            // the id and name that the queries read the group name from.
            await context.Database.ExecuteSqlRawAsync("CREATE SCHEMA access; CREATE TABLE access.\"DistributionGroups\" (\"Id\" uuid, \"Name\" text)");
            await context.Database.ExecuteSqlInterpolatedAsync($"INSERT INTO access.\"DistributionGroups\" VALUES ({DistGroupId}, {"Duty desk"})");
            // Seeded subcategories keyed by name; ToDictionaryAsync throws if two of them share a
            // name.
            Subcategories = await context.Categories.Where(c => c.ParentId != null).ToDictionaryAsync(c => c.Name);
            // RequestQueries is given only the connection string, under the DefaultConnection key.
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { ["ConnectionStrings:DefaultConnection"] = ConnectionString }).Build();
            Queries = new RequestQueries(configuration, _encryptor, NullLogger<RequestQueries>.Instance);
        }

        public Task DisposeAsync() => Task.CompletedTask;

        /// <summary>
        /// Plain settable properties; SeedAsync sets only ContentRootPath.
        /// </summary>
        private class Env : IHostingEnvironment
        {
            public string EnvironmentName { get; set; } public string ApplicationName { get; set; } public string WebRootPath { get; set; }
            public string ContentRootPath { get; set; } public IFileProvider WebRootFileProvider { get; set; } public IFileProvider ContentRootFileProvider { get; set; }
        }
    }

    /// <summary>
    /// xUnit makes a new instance for each test, so each test has its own context, disposed
    /// afterwards, while the fixture and its database are shared by the whole class.
    /// </summary>
    public class DataLayerTests : IClassFixture<DataLayerFixture>, IDisposable
    {
        private static readonly Guid New = StatusIdDict[RequestStatus.New], InProgress = StatusIdDict[RequestStatus.InProgress], Closed = StatusIdDict[RequestStatus.Closed];
        private static readonly Guid Group = DataLayerFixture.DistGroupId;
        /// <summary>
        /// Seeded subcategory names, used as keys into the fixture's dictionary.
        /// </summary>
        private const string Med = "Medical appointment", Lib = "Library books", Den = "Dental care", Course = "Course enrolment";
        private readonly DataLayerFixture _db;
        private readonly RequestsContext _context;
        private readonly RequestsRepository _repo;

        public DataLayerTests(DataLayerFixture db)
        {
            _db = db;
            _context = db.Context();
            _repo = new RequestsRepository(_context, db.Queries);
        }

        public void Dispose() => _context.Dispose();

        /// <summary>
        /// Midnight today plus the given hours, so T(1) comes before T(2) and rows are ordered
        /// within the day.
        /// </summary>
        private static DateTime T(int hours) => DateTime.Today.AddHours(hours);

        /// <summary>
        /// Defaults to midnight today, status New and the given location. The optional callback
        /// adjusts fields before the unsaved row is returned. FriendlyId is not set here.
        /// </summary>
        private Request Req(Guid by, string subcategory, Guid? location = null, Action<Request> set = null)
        {
            var request = new Request { RequestId = Guid.NewGuid(), CreatedBy = by, CreatedByName = "Inmate", CreatedDate = T(0), CategoryId = _db.Subcategories[subcategory].CategoryId, CurrentStatusId = New, LocationId = location };
            set?.Invoke(request);
            return request;
        }

        /// <summary>
        /// The step's CreatedDate is T(step), so steps are created in step order.
        /// </summary>
        private static WorkflowResponse Step(Request r, int step, Guid group, WorkflowStatus status = None) =>
            new() { Id = Guid.NewGuid(), RequestId = r.RequestId, Step = step, GroupId = group, Status = status, CreatedDate = T(step) };

        /// <summary>
        /// CreatedBy.Value needs the request to have a creator, which Req always sets.
        /// </summary>
        private static ActivityLog Log(Request r) => new() { Id = Guid.NewGuid(), RequestId = r.RequestId, CreatedDate = DateTime.Now, CreatedBy = r.CreatedBy.Value };

        /// <summary>
        /// Rows go in through a separate context, so the test's own context tracks nothing and
        /// every read reaches the database.
        /// </summary>
        private async Task AddAsync(params object[] rows)
        {
            await using var context = _db.Context();
            context.AddRange(rows);
            await context.SaveChangesAsync();
        }

        /// <summary>The id first, then 499 others: lists of this size go through the temp tables.</summary>
        private static List<Guid> Pad(Guid id) => Enumerable.Range(0, 499).Select(_ => Guid.NewGuid()).Prepend(id).ToList();

        /// <summary>
        /// Compares as sorted sequences, ignoring the order the query returned.
        /// </summary>
        private static void Same(IEnumerable<Guid> expected, IEnumerable<Guid> actual) => Assert.Equal(expected.Order(), actual.Order());

        /// <summary>In one location: a user's new, closed and confidential requests and another's anonymous one; the user's one elsewhere.</summary>
        private async Task<(Guid, Guid, Request, Request, Request, Request, Request)> ListDataAsync()
        {
            // Hours 1 to 4 give the submission order open, closed, anonymous, secret; elsewhere
            // keeps midnight but lies in another location.
            Guid user = Guid.NewGuid(), location = Guid.NewGuid();
            var open = Req(user, Med, location, r => r.CreatedDate = T(1));
            var closed = Req(user, Lib, location, r => { r.CreatedDate = T(2); r.CurrentStatusId = Closed; });
            var anonymous = Req(Guid.NewGuid(), Course, location, r => { r.CreatedDate = T(3); r.CurrentStatusId = InProgress; r.IsAnonymous = true; r.CreatedByName = "Secret Sam"; });
            var secret = Req(user, Den, location, r => { r.CreatedDate = T(4); r.IsConfidential = true; });
            var elsewhere = Req(user, Den, Guid.NewGuid());
            await AddAsync(open, closed, anonymous, secret, elsewhere);
            return (user, location, open, closed, anonymous, secret, elsewhere);
        }

        [Fact]
        public async Task Seed_creates_its_rows_once_with_the_closed_statuses_marked()
        {
            // Counts of statuses, categories, system messages, access times and supported file
            // types.
            async Task<int[]> Counts() => [await _context.Statuses.CountAsync(), await _context.Categories.CountAsync(), await _context.SystemMessages.CountAsync(), await _context.AccessTimes.CountAsync(), await _context.SupportedFileTypes.CountAsync()];
            var before = await Counts();
            // Seeding again on a new context must add nothing.
            await using (var again = _db.Context()) await _db.SeedAsync(again);
            Assert.Equal(before, await Counts());
            // Indices 0, 1 and 3 hold six statuses, six categories and seven access times.
            Assert.Equal([6, 6, 7], new[] { before[0], before[1], before[3] });

            // Ordered by StatusId, the seeded statuses run from New to Rejected, with the first
            // two open and the other four closed.
            var statuses = await _context.Statuses.OrderBy(s => s.StatusId).ToListAsync();
            Assert.Equal(["New", "In Progress", "Closed", "Cancelled", "Approved", "Rejected"], statuses.Select(s => s.Name));
            Assert.Equal([false, false, true, true, true, true], statuses.Select(s => s.IsClosed));
        }

        [Fact]
        public async Task GetInmateRequests_lists_the_users_requests_with_category_and_status_names()
        {
            var user = Guid.NewGuid();
            var open = Req(user, Med);
            var closed = Req(user, Lib, set: r => r.CurrentStatusId = Closed);
            // The third request belongs to another user and must not appear.
            await AddAsync(open, closed, Req(Guid.NewGuid(), Den));

            // Friendly ids follow insertion order here, so sorting by them puts open before
            // closed.
            var rows = (await _repo.GetInmateRequestQueryModels(user)).OrderBy(r => r.FriendlyId).ToList();
            Assert.Equal([open.RequestId, closed.RequestId], rows.Select(r => r.RequestId));
            // CategoryName joins the subcategory and its parent with a dash, and IsClosed follows
            // the status.
            Assert.Equal(("Medical appointment - Health", "New", false, New), (rows[0].CategoryName, rows[0].StatusName, rows[0].IsClosed, rows[0].CurrentStatusId));
            Assert.Equal(("Library books - Education", "Closed", true, Closed), (rows[1].CategoryName, rows[1].StatusName, rows[1].IsClosed, rows[1].CurrentStatusId));
            // CreatedDateString is the date in the general short format of the current culture.
            Assert.Equal((open.CreatedDate, open.CreatedDate.ToString("g")), (rows[0].CreatedDate, rows[0].CreatedDateString));
        }

        [Fact]
        public async Task GetRequest_returns_the_request_with_its_activities_only_when_every_filter_passes()
        {
            var user = Guid.NewGuid();
            var secret = Req(user, Med, set: r => r.IsConfidential = true);
            var plain = Req(user, Lib);
            var anonymous = Req(Guid.NewGuid(), Lib, set: r => r.IsAnonymous = true);
            // The confidential request gets two activity logs, and the other two get none.
            await AddAsync(secret, plain, anonymous, Log(secret), Log(secret));
            // Wraps GetRequestQueryModel with defaults of no status filter, no search, and
            // confidential requests allowed.
            async Task<List<RequestQueryModel>> Get(Request r, IEnumerable<Guid> users, List<Guid> statuses = null, string search = null, bool confidential = true) =>
                (await _repo.GetRequestQueryModel(r.RequestId, users, statuses, search, confidential)).ToList();

            // When every filter passes, the row carries the parent's name and id, the status name
            // and the seeded processing deadline of 3.
            var found = Assert.Single(await Get(secret, [user]));
            Assert.Equal((secret.FriendlyId, Med, "Health", _db.Subcategories[Med].ParentId, "New", (int?)3), (found.FriendlyId, found.CategoryName, found.ParentCategoryName, found.ParentCategoryId, found.StatusName, found.ProcessingDeadline));
            // Counting distinct ids shows that both logs come back.
            Assert.Equal(2, found.ActivityLogs.Select(a => a.Id).Distinct().Count());
            Assert.Empty(Assert.Single(await Get(plain, [user])).ActivityLogs);
            // The anonymous request is returned even though its creator is not in the user list.
            Assert.Single(await Get(anonymous, [user]));
            // The padded user list must give the same match as the one-id list.
            Assert.Single(await Get(secret, Pad(user)));
            Assert.Single(await Get(secret, [user], [New, Closed]));
            Assert.Single(await Get(secret, [user], search: "Health"));

            // Each failing filter hides the row on its own: confidential not allowed, another
            // user, a status list without New, or a search for another category.
            Assert.Empty(await Get(secret, [user], confidential: false));
            Assert.Empty(await Get(secret, [Guid.NewGuid()]));
            Assert.Empty(await Get(secret, [user], [Closed]));
            Assert.Empty(await Get(secret, [user], search: "Library"));
        }

        [Fact]
        public async Task GetRequests_filters_searches_pages_and_counts()
        {
            var (user, location, open, closed, anonymous, secret, elsewhere) = await ListDataAsync();
            async Task Is(Task<PaginatedRequestResult> call, int total, params Request[] expected)
            {
                var page = await call;
                Assert.Equal(total, page.TotalCount);
                Assert.Equal(expected.Select(r => r.RequestId), page.Items.Select(r => r.RequestId));
            }
            // Defaults are the user, the location, submission date ascending, ten per page on page
            // 1 and two on any other page, and Anonyme as the label for anonymous creators.
            Task<PaginatedRequestResult> List(List<Guid> statuses = null, string search = null, bool confidential = false, int page = 1, StaffRequestsColumns sort = StaffRequestsColumns.SubmissionDate,
                SortDirection direction = SortDirection.Ascending, bool deadline = false, List<Guid> excluded = null, List<Guid> locations = null, Dictionary<Guid, string> translations = null, List<Guid> users = null) =>
                _repo.GetRequestQueryModels(users ?? [user], statuses, search, confidential, page, page == 1 ? 10 : 2, sort, direction, deadline, excluded, locations ?? [location], translations, "Anonyme");

            // The confidential request stays out unless allowed, and the one elsewhere lies
            // outside the location.
            await Is(List(), 3, open, closed, anonymous);
            await Is(List(confidential: true), 4, open, closed, anonymous, secret);
            await Is(List([Closed]), 1, closed);
            await Is(List(search: "Library"), 1, closed);
            // An anonymous request is found by the label passed in; its stored creator name
            // matches nothing.
            await Is(List(search: "Anonyme"), 1, anonymous);
            await Is(List(search: "Secret"), 0);
            // Page 2 at two per page holds only the third of the three rows, while TotalCount
            // stays 3.
            await Is(List(page: 2), 3, anonymous);
            await Is(List(excluded: [open.RequestId]), 2, closed, anonymous);
            await Is(List(locations: [elsewhere.LocationId.Value]), 1, elsewhere);
            // With 500-element lists for users, exclusions and locations, the result matches the
            // short-list case, with the closed request excluded.
            await Is(List(users: Pad(user), excluded: Pad(closed.RequestId), locations: Pad(location)), 2, open, anonymous);
            // Only subcategories with a deadline, by days left (Library books: 5, Medical appointment: 3).
            await Is(List(sort: StaffRequestsColumns.Subcategory, direction: SortDirection.Descending, deadline: true), 2, closed, open);
            // A translated status sorts by its translation; one without keeps its stored name.
            await Is(List(sort: StaffRequestsColumns.Status), 3, closed, anonymous, open);
            // Zclosed sorts after In Progress and New, so closed moves from first to last.
            await Is(List(sort: StaffRequestsColumns.Status, translations: new() { [Closed] = "Zclosed" }), 3, anonymous, open, closed);

            var row = (await List()).Items.First();
            // The first row by date is the open one; it has no workflow steps, so HasWorkflow is
            // false.
            Assert.Equal((open.FriendlyId, open.CategoryId, Med, "Health", New, "New", false, false), (row.FriendlyId, row.CategoryId, row.CategoryName, row.ParentCategoryName, row.StatusId, row.StatusName, row.IsClosed, row.HasWorkflow));
        }

        [Fact]
        public async Task GetRequests_names_the_assignee_from_the_user_the_group_or_the_current_workflow_step()
        {
            Guid user = Guid.NewGuid(), location = Guid.NewGuid();
            var rows = new List<object>();
            // Adds a request and one workflow step per answer, numbered from 1. Only the step at
            // groupStep uses the fixture's named group; the others use random groups that have no
            // name.
            Request Add(Action<Request> set = null, int groupStep = 0, params WorkflowStatus[] answers)
            {
                var r = Req(user, Den, location, set);
                rows.Add(r);
                rows.AddRange(answers.Select((a, i) => Step(r, i + 1, i + 1 == groupStep ? Group : Guid.NewGuid(), a)));
                return r;
            }
            // A directly assigned person's name wins over the group also set on the request.
            var person = Add(r => { r.AssignedTo = Guid.NewGuid(); r.AssignedToName = "Officer Ann"; r.DistributionGroupIdAssignedTo = Group; });
            var group = Add(r => r.DistributionGroupIdAssignedTo = Group);
            var none = Add();
            // The expected names show which step is used: the first step that is not Approved
            // (step 3 here, step 1 when rejected or unanswered), or the last step when all are
            // Approved.
            var next = Add(null, 3, Approved, Approved, None);
            var rejected = Add(null, 1, Rejected, None);
            var unanswered = Add(null, 1, None, None);
            var last = Add(null, 2, Approved, Approved);
            await AddAsync(rows.ToArray());

            var items = (await _repo.GetRequestQueryModels([user], null, null, locationIds: [location])).Items.ToDictionary(r => r.RequestId);
            Assert.Equal("Officer Ann", items[person.RequestId].AssignedToName);
            // With no person, group or workflow, the assignee name stays null.
            Assert.Null(items[none.RequestId].AssignedToName);
            foreach (var r in new[] { group, next, rejected, unanswered, last })
                Assert.Equal("Duty desk", items[r.RequestId].AssignedToName);
            Assert.True(items[next.RequestId].HasWorkflow);
            Assert.Equal([1, 2, 3], items[next.RequestId].Workflows.Select(w => w.Step));
            // HasWorkflow needs workflow steps; a group assignment alone does not set it.
            Assert.False(items[group.RequestId].HasWorkflow);

            // Searching for part of the group's name matches every request whose group or current
            // step carries it, including the one shown with a person's name. Only the request with
            // no assignee is left out.
            Same([person.RequestId, group.RequestId, next.RequestId, rejected.RequestId, unanswered.RequestId, last.RequestId],
                (await _repo.GetRequestQueryModels([user], null, "Duty", locationIds: [location])).Items.Select(r => r.RequestId));
        }

        /// <summary>
        /// Every column paired with every direction.
        /// </summary>
        public static IEnumerable<object[]> Sorts =>
            from column in Enum.GetValues<StaffRequestsColumns>() from direction in Enum.GetValues<SortDirection>() select new object[] { column, direction };

        [Theory]
        [MemberData(nameof(Sorts))]
        public async Task GetRequests_sorts_by_the_column_in_the_direction(StaffRequestsColumns column, SortDirection direction)
        {
            Guid user = Guid.NewGuid(), location = Guid.NewGuid();
            // Three requests with distinct dates, creator names, statuses, subcategories and
            // assignees. The third is assigned only through the group, and the second has no
            // assignee and no modified date.
            await AddAsync(
                Req(user, Med, location, r => { r.CreatedDate = T(2); r.CreatedByName = "Bob"; r.AssignedTo = Guid.NewGuid(); r.AssignedToName = "Officer Ann"; r.ModifiedDate = T(5); }),
                Req(user, Lib, location, r => { r.CreatedDate = T(1); r.CreatedByName = "Cid"; r.CurrentStatusId = Closed; }),
                Req(user, Den, location, r => { r.CreatedDate = T(3); r.CreatedByName = "Ann"; r.CurrentStatusId = InProgress; r.DistributionGroupIdAssignedTo = Group; r.ModifiedDate = T(4); }));

            var items = (await _repo.GetRequestQueryModels([user], null, null, sort: column, direction: direction, locationIds: [location])).Items;
            var keys = items.Select<RequestQueryModel, object>(r => column switch
            {
                StaffRequestsColumns.FriendlyId => r.FriendlyId,
                StaffRequestsColumns.Status => r.StatusName,
                StaffRequestsColumns.Inmate => r.CreatedByName,
                StaffRequestsColumns.SubmissionDate => r.CreatedDate,
                StaffRequestsColumns.Category => r.ParentCategoryName,
                StaffRequestsColumns.Subcategory => r.CategoryName,
                StaffRequestsColumns.AssignedTo => r.AssignedToName,
                _ => r.ModifiedDate
            }).ToList();
            // The database sorts text by code point; a null sorts lowest, as on SQL Server.
            var comparer = Comparer<object>.Create((x, y) => x is string || y is string ? string.CompareOrdinal((string)x, (string)y) : Comparer<object>.Default.Compare(x, y));
            // Keys must be distinct so the order is fully determined; only the Category column
            // allows one repeated value among the three rows.
            Assert.Equal(3, keys.Distinct().Count() + (column == StaffRequestsColumns.Category ? 1 : 0));
            // LINQ ordering is stable, so tied rows keep the order returned, and only the
            // direction is checked for them.
            Assert.Equal(direction == SortDirection.Ascending ? keys.Order(comparer) : keys.OrderDescending(comparer), keys);
        }

        [Theory]
        [InlineData(QuotaFrequency.Day)]
        [InlineData(QuotaFrequency.Week)]
        [InlineData(QuotaFrequency.Month)]
        public async Task CheckExceedQuota_counts_only_the_requests_inside_the_window(QuotaFrequency frequency)
        {
            var today = DateTime.Today;
            // Windows run from today to tomorrow, from Monday to the next Monday, or from the
            // first of the month to the first of the next. For a Wednesday, (3 + 6) % 7 = 2 gives
            // the Monday two days back and the next Monday five days ahead; for a Sunday the
            // Monday is six days back.
            var (start, end) = frequency switch
            {
                QuotaFrequency.Day => (today, today.AddDays(1)),
                QuotaFrequency.Week => (today.AddDays(-(((int)today.DayOfWeek + 6) % 7)), today.AddDays(7 - (((int)today.DayOfWeek + 6) % 7))),
                _ => (today.AddDays(1 - today.Day), today.AddDays(1 - today.Day).AddMonths(1))
            };
            var user = Guid.NewGuid();
            // Uses a seeded subcategory; the fresh user keeps other tests' requests out of the
            // count.
            var subcategory = _db.Subcategories[Med].CategoryId;
            // Inside: the window's first instant and last second; outside: the second before and the next window's start.
            await AddAsync(new[] { start, end.AddSeconds(-1), start.AddSeconds(-1), end }.Select(d => (object)Req(user, Med, set: r => r.CreatedDate = d)).ToArray());

            // A repository on the test's own context, called synchronously.
            var categories = new CategoryRepository(_context);
            Assert.True(categories.CheckExceedQuota(user, frequency, 3, [subcategory]));
            Assert.False(categories.CheckExceedQuota(user, frequency, 2, [subcategory]));
        }
    }
}

/*
 * Seeds a small category tree with four requests straight into the EF context. It then asks the
 * reporting endpoints for summary and detail CSVs and a chart summary, and checks the counts and
 * columns. SeedAsync returns the new top category's id. Report wraps that id in a request body
 * covering the last seven days. ReadCsv posts the body as a given login and turns the returned
 * file into row models. Each test seeds its own uniquely named category, so requests left by
 * earlier seeds in the shared database never enter its counts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Threading.Tasks;
using CsvHelper;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Requests.API.Application.Models.Reports;
using Requests.Infrastructure;
using Requests.Infrastructure.Abstractions;
using Requests.Infrastructure.Entities;
using Xunit;
using static Requests.Tests.StandIn;

namespace Requests.Tests
{
    [Collection("api")]
    public class ReportingTests
    {
        /// <summary>
        /// Captured once per class, so every seeded date and every report window is measured from
        /// the same midnight.
        /// </summary>
        private static readonly DateTime Today = DateTime.Today;
        private readonly ApiFixture _api;

        public ReportingTests(ApiFixture api) => _api = api;

        /// <summary>
        /// A new category with subcategories Visits and Phone credit, and four requests of dan's in Wing A:
        /// Visits: open from 2 days ago (assigned to alice); from 3 days ago, answered and closed by alice yesterday.
        /// Phone credit: confidential, open from yesterday; open from 20 days ago, before the week the tests report on.
        /// </summary>
        private async Task<Guid> SeedAsync()
        {
            using var scope = _api.Factory.Services.CreateScope();
            // The scope stays open until the method ends, after SaveChangesAsync has written
            // everything through this context.
            var db = scope.ServiceProvider.GetRequiredService<RequestsContext>();
            // Friendly ids as CreateRequest gives them, after the highest one.
            var friendlyId = await scope.ServiceProvider.GetRequiredService<IRequestsRepository>().GetMaxFriendlyIdAsync();
            // Visits was edited after its closed request came in, which stays with the earlier version, deleted.
            var visitsBefore = new Category { CategoryId = Guid.NewGuid(), Name = "Visits", CreatedDate = Today, IsDeleted = true };
            // Points at the deleted earlier version as both original and root original. The tests
            // expect the request filed under that version to be reported as "Visits", in the same
            // row as the open one.
            var visits = new Category { CategoryId = Guid.NewGuid(), Name = "Visits", CreatedDate = Today, OriginalCategoryId = visitsBefore.CategoryId, RootOriginalCategoryId = visitsBefore.CategoryId };
            var phone = new Category { CategoryId = Guid.NewGuid(), Name = "Phone credit", CreatedDate = Today };
            // The random name keeps each seed's top category distinct. All three subcategories,
            // including the deleted one, are its children.
            var category = new Category { CategoryId = Guid.NewGuid(), Name = $"Report {Guid.NewGuid():N}", CreatedDate = Today, Children = new List<Category> { visits, phone, visitsBefore } };
            // Builds a request with a New entry at 09:00 daysAgo days back, plus a Closed entry
            // when closedDaysAgo is given. The request's created date comes from the first entry
            // and its current status from the last. Each call bumps the captured friendlyId, so
            // ids follow call order: the open visit gets max+1 and the old credit max+4.
            Request Add(Category subcategory, int daysAgo, string body, int? closedDaysAgo = null)
            {
                var history = new List<StatusChange> { new StatusChange { StatusId = StatusHelper.StatusIdDict[StatusHelper.RequestStatus.New], CreatedDate = Today.AddDays(-daysAgo).AddHours(9), CreatedBy = Dan } };
                if (closedDaysAgo is int closed)
                    history.Add(new StatusChange { StatusId = StatusHelper.StatusIdDict[StatusHelper.RequestStatus.Closed], CreatedDate = Today.AddDays(-closed).AddHours(9), CreatedBy = Alice });
                return new Request
                {
                    RequestId = Guid.NewGuid(), FriendlyId = ++friendlyId, Body = body, CategoryId = subcategory.CategoryId, LocationId = WingA, CreatedBy = Dan, CreatedByName = "Dan Morris",
                    CreatedDate = history[0].CreatedDate, CurrentStatusId = history.Last().StatusId, StatusHistory = history
                };
            }

            var open = Add(visits, 2, "Open visit");
            open.AssignedTo = Alice;
            // Opened 3 days ago and closed 1 day ago, so both events fall inside the seven-day
            // window and its open duration is 2 days.
            var closedRequest = Add(visitsBefore, 3, "Closed visit", 1);
            closedRequest.Responses = new List<Response> { new Response { ResponseBody = "Booked", CreatedDate = Today.AddDays(-1), CreatedBy = Alice } };
            var confidential = Add(phone, 1, "Confidential credit");
            confidential.IsConfidential = true;

            db.Categories.Add(category);
            // The request from 20 days ago is added inline. It lies before the window, so it
            // counts only among requests still open on the export date.
            db.Requests.AddRange(open, closedRequest, confidential, Add(phone, 20, "Old credit"));
            await db.SaveChangesAsync();
            return category.CategoryId;
        }

        /// <summary>
        /// Window from Today-7 to endDate (default Today), exported as of Today, for every user.
        /// The seeded requests sit in Wing A, which the detail row places under Northgate, so
        /// selecting Northgate takes them in.
        /// </summary>
        private static object Report(Guid category, ReportType type, DateTime? endDate = null) => new
        {
            startDate = Today.AddDays(-7), endDate = endDate ?? Today, exportDate = Today, locationIds = new[] { Northgate }, userIds = new Guid[0],
            categories = new[] { category }, isSelectedAllUsers = true, reportType = (int)type
        };

        private async Task<List<T>> ReadCsv<T>(string user, object body)
        {
            // The endpoint answers with JSON holding contentType and fileStream rather than a raw
            // file. Casting fileStream to byte[] decodes its base64 text.
            var file = JObject.Parse(await (await (await _api.ClientFor(user)).PostAsJsonAsync("api/Reporting/report", body)).Content.ReadAsStringAsync());
            Assert.Equal("text/csv", (string)file["contentType"]);
            using var csv = new CsvReader(new StringReader(Encoding.UTF8.GetString((byte[])file["fileStream"])), CultureInfo.GetCultureInfo("en-GB"));
            return csv.GetRecords<T>().ToList();
        }

        [Fact]
        public async Task Summary_report_counts_opened_closed_and_open_requests_per_category_and_subcategory()
        {
            var rows = await ReadCsv<RequestSummaryRowModel>("alice", Report(await SeedAsync(), ReportType.Summary));

            // The first row, with an empty subcategory name, is the category total; the
            // subcategories follow by name.
            Assert.Equal(new[] { "", "Phone credit", "Visits" }, rows.Select(r => r.SubCategoryName));
            // Phone credit: 1 opened in the window (the confidential one), 0 closed, 2 open on the
            // export date (that one plus the old one). Visits: 2 opened, 1 closed, 1 still open.
            // The total row adds these up to (3, 1, 3).
            Assert.Equal(new[] { (3, 1, 3), (1, 0, 2), (2, 1, 1) }, rows.Select(r => (r.RequestOpened, r.RequestClosed, r.OpenRequestsOnExportDate)));
        }

        [Fact]
        public async Task Detail_report_has_a_row_per_request_and_confidential_ones_only_with_the_permission()
        {
            var category = await SeedAsync();
            var rows = await ReadCsv<RequestDetailRowModel>("alice", Report(category, ReportType.Detail));

            // The old request is open but lies outside the window, so the detail report lists only
            // three rows.
            Assert.Equal(new[] { "Closed visit", "Confidential credit", "Open visit" }, rows.Select(r => r.RequestDetail).OrderBy(b => b));
            var closed = rows.Single(r => r.RequestDetail == "Closed visit");
            Assert.Equal(("Closed", "A1234BC", "Dan Morris", "National Estate > HMP Northgate > Wing A", "Visits"),
                (closed.Status, closed.InmateMIN, closed.InmateName, closed.InmateLocation, closed.SubCategory));
            // OpenDuration "2" is the span from creation 3 days ago to closing 1 day ago.
            // WorkflowRequest is "No" because the seed adds no workflow steps.
            Assert.Equal(("Booked", "Alice Walker", "No", "2"), (closed.StaffResponse, closed.ClosedBy, closed.WorkflowRequest, closed.OpenDuration));

            // carol's report leaves out the confidential request that alice's includes.
            var withoutConfidential = await ReadCsv<RequestDetailRowModel>("carol", Report(category, ReportType.Detail));
            Assert.Equal(new[] { "Closed visit", "Open visit" }, withoutConfidential.Select(r => r.RequestDetail).OrderBy(b => b));
        }

        [Fact]
        public async Task Report_with_start_date_after_end_date_gets_400_from_the_validator()
        {
            // An end date of Today-8 falls before the fixed start of Today-7. The category id need
            // not exist, because the body is refused on its dates.
            var response = await (await _api.ClientFor("alice")).PostAsJsonAsync("api/Reporting/report", Report(Guid.NewGuid(), ReportType.Summary, Today.AddDays(-8)));
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            // Validation errors are keyed by property name under "errors".
            Assert.NotNull(JObject.Parse(await response.Content.ReadAsStringAsync())["errors"]["StartDate"]);
        }

        [Fact]
        public async Task Chart_summary_totals_requests_per_category_and_open_closed_assigned()
        {
            var category = await SeedAsync();
            var response = await (await _api.ClientFor("alice")).PostAsJsonAsync("api/Reporting/chart/summary", Report(category, ReportType.Summary));
            var chart = JObject.Parse(await response.Content.ReadAsStringAsync());

            // There is one chart entry for the one selected category. Its total of 3 leaves out
            // the request opened before the window.
            Assert.Equal(3, (int)chart["chartDetails"].Single()["totalRequest"]);
            // Two of the three window requests are still open and one is closed; only the open
            // visit has an assignee.
            Assert.Equal((2, 1, 1), ((int)chart["totalOpenRequest"], (int)chart["totalClosedRequest"], (int)chart["totalRequestAssigned"]));
        }
    }
}

/*
 * Builds the request report as CSV bytes, and the category summary chart, from one pipeline. It
 * picks top-level categories and maps every id a subcategory has carried to that subcategory and
 * its category. It then loads the requests with those ids, filtered by location subtree, creators
 * and confidentiality. The summary report counts opened, closed and still-open requests per
 * category and subcategory. The detail report gives one row per request created in range, filled
 * in with user, location and group names from other services.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CsvHelper;
using Microsoft.EntityFrameworkCore;
using Requests.API.Application.Abstractions;
using Requests.API.Application.Extensions;
using Requests.API.Application.Models.Reports;
using Requests.Infrastructure.Abstractions;
using Requests.Infrastructure.Entities;

namespace Requests.API.Application.Services
{
    /// <summary>
    /// Reports over the requests of the chosen top-level categories (with their subcategories), locations (with their
    /// children) and inmates. A date range takes in the whole of its end day.
    /// </summary>
    public class ReportingService : IReportingService
    {
        private readonly IRequestsRepository _requestsRepository;
        private readonly ICategoryRepository _categoryRepository;
        private readonly IUsersService _usersService;
        private readonly ILocationsService _locationsService;
        private readonly IStringResourceService _stringResourceService;

        public ReportingService(IRequestsRepository requestsRepository, ICategoryRepository categoryRepository, IUsersService usersService,
            ILocationsService locationsService, IStringResourceService stringResourceService)
        {
            _requestsRepository = requestsRepository;
            _categoryRepository = categoryRepository;
            _usersService = usersService;
            _locationsService = locationsService;
            _stringResourceService = stringResourceService;
        }

        public async Task<CsvFile> GetRequestReportCsvAsync(ConfigurationReportModel model, string locale, string language)
        {
            // GetCultureInfo throws CultureNotFoundException for an unknown locale name. The
            // culture formats dates and numbers and, through CsvHelper, sets the field delimiter
            // from its list separator; for example, de-DE gives ";".
            var culture = CultureInfo.GetCultureInfo(locale);
            // A plain int cast: any value other than Summary, undefined values included, produces
            // the detail report.
            var reportType = (ReportType)model.ReportType;
            var categories = await GetCategories(model.Categories, model.IsSelectedAllCategories);
            var versions = SubcategoryVersions(categories);
            // versions.Keys holds every id a request may carry, so requests filed under an earlier
            // version of a subcategory are still loaded. Requests filed directly under a top-level
            // category id are not among them.
            var requests = await GetRequests(versions.Keys.ToList(), model.LocationIds, model.UserIds, model.IsSelectedAllUsers, model.IncludeConfidentialItems);
            bool InRange(DateTime date) => IsWithin(date, model.StartDate, model.EndDate);
            // Builds one row over the loaded requests chosen by isIn. RequestOpened counts those
            // created in range. RequestClosed counts those given any closed status in range, once
            // per request even if closed twice. OpenRequestsOnExportDate counts those created by
            // the end of the export day whose last status by then is not closed.
            RequestSummaryRowModel SummaryRow(string category, string subcategory, Func<Request, bool> isIn)
            {
                var inCategory = requests.Where(isIn).ToList();
                return new RequestSummaryRowModel
                {
                    CategoryName = category,
                    SubCategoryName = subcategory,
                    RequestOpened = inCategory.Count(r => InRange(r.CreatedDate)),
                    RequestClosed = inCategory.Count(r => r.StatusHistory.Any(s => s.Status.IsClosed && InRange(s.CreatedDate))),
                    OpenRequestsOnExportDate = inCategory.Count(r => r.CreatedDate < model.ExportDate.Date.AddDays(1) && !IsClosedAt(r, model.ExportDate))
                };
            }

            // The file name comes from the report type and the start and end dates as yyyyMMdd,
            // for example SummaryReport_ followed by both dates.
            return new CsvFile
            {
                Name = $"{reportType}Report_{model.StartDate:yyyyMMdd}_{model.EndDate:yyyyMMdd}.csv",
                ContentType = "text/csv",
                FileStream = reportType == ReportType.Summary
                    ? ToCsv(categories.SelectMany(c => c.Children.OrderBy(s => s.Name).Select(s => SummaryRow(c.Name, s.Name, r => versions[r.CategoryId].Subcategory == s))
                        .Prepend(SummaryRow(c.Name, null, r => versions[r.CategoryId].Category == c))), culture)
                    : ToCsv(await GetDetailRows(requests.Where(r => InRange(r.CreatedDate)).OrderBy(r => r.FriendlyId).ToList(), versions, model.ExportDate, culture, language), culture)
            };
        }

        public async Task<CategorySummaryChartModel> GetCategorySummaryChart(ConfigurationChartModel model)
        {
            var categories = await GetCategories(model.Categories, model.IsSelectedAllCategories);
            var versions = SubcategoryVersions(categories);
            // The chart always includes confidential requests and keeps only those created within
            // the date range.
            var requests = (await GetRequests(versions.Keys.ToList(), model.LocationIds, model.UserIds, model.IsSelectedAllUsers, true))
                .Where(r => IsWithin(r.CreatedDate, model.StartDate, model.EndDate)).ToList();

            return new CategorySummaryChartModel
            {
                ChartDetails = categories.Select(c => new CategorySummaryChartDetailsModel
                {
                    CategoryId = c.CategoryId,
                    CategoryName = c.Name,
                    TotalRequest = requests.Count(r => versions[r.CategoryId].Category == c)
                }).ToList(),
                TotalOpenRequest = requests.Count(r => !r.CurrentStatus.IsClosed),
                TotalClosedRequest = requests.Count(r => r.CurrentStatus.IsClosed),
                TotalRequestAssigned = requests.Count(r => r.AssignedTo.HasValue || r.DistributionGroupIdAssignedTo.HasValue)
            };
        }

        /// <summary>
        /// The chosen top-level categories, by name, with their subcategories.
        /// </summary>
        private async Task<List<Category>> GetCategories(IEnumerable<Guid> categoryIds, bool isSelectedAll)
        {
            // A null selection is treated as empty, which with isSelectedAll false yields no
            // categories and so an empty report.
            var ids = categoryIds?.ToList() ?? new List<Guid>();
            // Only rows with no ParentId are taken, so a subcategory id passed in categoryIds
            // matches nothing.
            return await _categoryRepository.GetCategories().Where(c => c.ParentId == null && (isSelectedAll || ids.Contains(c.CategoryId)))
                .OrderBy(c => c.Name).ToListAsync();
        }

        /// <summary>
        /// The subcategory and category of each id a request may carry: a subcategory's own and those of
        /// its earlier versions, which an edit keeps, deleted, with their requests.
        /// </summary>
        private Dictionary<Guid, (Category Subcategory, Category Category)> SubcategoryVersions(List<Category> categories) =>
            categories.SelectMany(c => c.Children.SelectMany(s =>
            {
                // A subcategory with no RootOriginalCategoryId is its own root.
                var root = s.RootOriginalCategoryId ?? s.CategoryId;
                // Yields the ids under the root, the root itself and the current id, without
                // repeats. For subcategory B with root R, where GetCategoryIdsByRootId(R) gives A
                // and B, the keys R, A and B all map to (B, its category). ToDictionary throws
                // ArgumentException if two subcategories produce the same id.
                return _categoryRepository.GetCategoryIdsByRootId(root).Append(root).Append(s.CategoryId).Distinct().Select(id => (id, s, c));
            })).ToDictionary(x => x.id, x => (x.s, x.c));

        private async Task<List<Request>> GetRequests(List<Guid> subcategoryIds, IEnumerable<Guid> locationIds, IEnumerable<Guid> userIds, bool isSelectedAllUsers, bool includeConfidential)
        {
            // The chosen locations plus all their descendants from the locations service; a
            // request with no LocationId is never included.
            var locations = (await _locationsService.GetChildrenIds(locationIds.ToList())).Concat(locationIds).ToList();
            var users = userIds?.ToList() ?? new List<Guid>();
            // All filters run in the database query. When specific users are chosen, requests with
            // no CreatedBy are left out, and confidential requests are kept only when
            // includeConfidential is true.
            return await _requestsRepository.GetRequests()
                .Where(r => subcategoryIds.Contains(r.CategoryId) && r.LocationId.HasValue && locations.Contains(r.LocationId.Value)
                    && (isSelectedAllUsers || (r.CreatedBy.HasValue && users.Contains(r.CreatedBy.Value))) && (includeConfidential || !r.IsConfidential))
                .ToListAsync();
        }

        private async Task<List<RequestDetailRowModel>> GetDetailRows(List<Request> requests, Dictionary<Guid, (Category Subcategory, Category Category)> versions,
            DateTime exportDate, CultureInfo culture, string language)
        {
            // Labels such as Anonymous, Yes and No come from the resource for the requested
            // language and fall back to the key text.
            var resource = _stringResourceService.GetResourceWithLangParam(language);
            // For a currently closed request, its latest closed history entry supplies the closer
            // and the closure date. An open request maps to null, even if it was closed earlier
            // and then reopened.
            var closings = requests.ToDictionary(r => r.RequestId, r => r.CurrentStatus.IsClosed ? r.StatusHistory.Where(s => s.Status.IsClosed).OrderBy(s => s.CreatedDate).LastOrDefault() : null);
            // One batch call covers all creators and closers; ids the users service does not
            // return later resolve to null names.
            var users = (await _usersService.GetUsersAsync(requests.Select(r => r.CreatedBy).Concat(closings.Values.Select(s => s?.CreatedBy))
                .Where(id => id.HasValue).Select(id => id.Value).Distinct().ToList())).ToDictionary(u => u.UserId);
            // LocationId.Value is always set here, because GetRequests loads only requests that
            // have a location.
            var locationIds = requests.Select(r => r.LocationId.Value).Distinct().ToList();
            // Pairs ids with strings by position, so this relies on the service answering in the
            // same order. Zip stops at the shorter list, so extra ids get no name.
            var locations = locationIds.Zip(await _locationsService.GetLocationStrings(locationIds)).ToDictionary(x => x.First, x => x.Second);
            // One call fetches names for every distinct workflow group across all the rows.
            var groups = (await _usersService.GetDistGroupsName(requests.SelectMany(r => r.WorkflowResponses).Select(w => w.GroupId).Distinct(), true))
                .ToDictionary(g => g.GroupId, g => g.Name);
            // The g format is the culture's short date plus short time, for example month/day/year
            // with hour and minute for en-US.
            string Date(DateTime? date) => date?.ToString("g", culture);
            string UserName(Guid? id) => id.HasValue && users.TryGetValue(id.Value, out var user) ? user.DisplayName : null;
            string GroupName(Guid id) => groups.TryGetValue(id, out var name) ? name : null;

            return requests.Select(r =>
            {
                var closing = closings[r.RequestId];
                // The latest staff response by creation time, or null when there is none.
                var response = r.Responses.OrderBy(x => x.CreatedDate).LastOrDefault();
                var workflows = r.WorkflowResponses.OrderBy(w => w.Step).ToList();
                // The workflow step answered last, by RespondedAt, names the group shown as the
                // closer when the request is closed.
                var lastWorkflow = workflows.Where(w => w.RespondedAt.HasValue).OrderBy(w => w.RespondedAt).LastOrDefault();
                return new RequestDetailRowModel
                {
                    RequestID = r.FriendlyId,
                    Status = r.CurrentStatus.Name,
                    InmateMIN = r.IsAnonymous ? null : users.GetValueOrDefault(r.CreatedBy ?? Guid.Empty)?.UniqueReference,
                    InmateName = r.IsAnonymous ? resource.GetLocalizedString("Anonymous") : UserName(r.CreatedBy) ?? r.CreatedByName,
                    InmateLocation = locations.GetValueOrDefault(r.LocationId.Value),
                    SubmissionDate = Date(r.CreatedDate),
                    Category = versions[r.CategoryId].Category.Name,
                    SubCategory = versions[r.CategoryId].Subcategory.Name,
                    RequestDetail = r.Body,
                    StaffResponse = response?.ResponseBody,
                    ResponseDate = Date(response?.CreatedDate),
                    ClosedBy = UserName(closing?.CreatedBy),
                    AssignedStaffMember = r.AssignedToName,
                    WorkflowRequest = resource.GetLocalizedString(workflows.Any() ? "Yes" : "No"),
                    WorkflowGroups = string.Join(", ", workflows.Select(w => GroupName(w.GroupId))),
                    ClosureDate = Date(closing?.CreatedDate),
                    ClosedByWorkflowGroup = closing != null && lastWorkflow != null ? GroupName(lastWorkflow.GroupId) : null,
                    OpenDuration = ((int)((closing?.CreatedDate ?? exportDate) - r.CreatedDate).TotalDays).ToString(culture)
                };
            }).ToList();
        }

        /// <summary>
        /// The end day is inclusive: everything before the midnight that ends EndDate's day is
        /// accepted, whatever EndDate's time. StartDate's time is dropped too, so its whole day
        /// counts.
        /// </summary>
        private static bool IsWithin(DateTime date, DateTime startDate, DateTime endDate) => date >= startDate.Date && date < endDate.Date.AddDays(1);

        /// <summary>
        /// Whether the last status a request was given by the end of the day is a closed one.
        /// </summary>
        private static bool IsClosedAt(Request request, DateTime day) =>
            request.StatusHistory.Where(s => s.CreatedDate < day.Date.AddDays(1)).OrderBy(s => s.CreatedDate).LastOrDefault()?.Status.IsClosed ?? false;

        /// <summary>
        /// CsvHelper writes a header row from T's public properties and then one line per row, in
        /// the given order, using the culture's delimiter and formatting.
        /// </summary>
        private static byte[] ToCsv<T>(IEnumerable<T> rows, CultureInfo culture)
        {
            using var writer = new StringWriter();
            // The CsvWriter is disposed before the StringWriter is read so that its buffered
            // output is flushed into the writer first.
            using (var csv = new CsvWriter(writer, culture))
            {
                csv.WriteRecords(rows);
            }

            // Encoding.UTF8.GetBytes emits no byte order mark, so the file is UTF-8 without one.
            return Encoding.UTF8.GetBytes(writer.ToString());
        }
    }
}

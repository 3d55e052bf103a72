/*
 * Wraps an Entity Framework Core context for request data. Reads either return IQueryable chains
 * that callers finish themselves, or load Request entities with their related collections. Some
 * reads hand off to the query object for projected, paged or id-list results. Create, Update,
 * Delete and the range removals only stage changes in the shared context, and nothing is written
 * until a caller saves through UnitOfWork, which is that same context. UpdateRequestsAssignToStaff
 * is the exception because it saves by itself.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Requests.Infrastructure.Abstractions;
using Requests.Infrastructure.Entities;
using Requests.Infrastructure.Entities.Auditing;
using Requests.Infrastructure.Models;
using Requests.Infrastructure.Models.Enums;
using Requests.Infrastructure.Queries;

namespace Requests.Infrastructure.Repository
{
    public class RequestsRepository : IRequestsRepository
    {
        /// <summary>
        /// Serves both reads and staged writes, so entities loaded with tracking and later staged
        /// changes belong to one change tracker and one save.
        /// </summary>
        private readonly RequestsContext _context;
        private readonly IRequestQueries _queries;

        /// <summary>
        /// Callers commit by saving through this property, and that save writes every change staged
        /// on the context by any method here.
        /// </summary>
        public IUnitOfWork UnitOfWork { get { return _context; } }

        public RequestsRepository(RequestsContext context, IRequestQueries queries)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
            _queries = queries ?? throw new ArgumentNullException(nameof(queries));
        }

        /// <summary>
        /// No ordering is applied, so when several statuses are open the database decides which one
        /// comes back; null when every status is closed.
        /// </summary>
        public async Task<Status> GetOpenStatus()
        {
            return await _context.Statuses.FirstOrDefaultAsync(x => !x.IsClosed);
        }

        /// <summary>
        /// Results are not tracked, so changes to them persist only if passed to Update or
        /// UpdateRange before saving.
        /// </summary>
        public IQueryable<Request> GetRequests()
        {
            return _context.Requests.Include(x => x.StatusHistory).ThenInclude(x => x.Status)
                .Include(x => x.CurrentStatus)
                .Include(x => x.Responses)
                .Include(x => x.WorkflowResponses)
                .AsNoTracking();
        }

        /// <summary>
        /// Contains becomes an IN filter, so an empty list yields no requests; results stay
        /// tracked, unlike GetRequests.
        /// </summary>
        public IQueryable<Request> GetRequestsByCategoryIds(List<Guid> categoryIds)
        {
            return _context.Requests.Where(r => categoryIds.Contains(r.CategoryId)).Include(x => x.StatusHistory).ThenInclude(x => x.Status);
        }

        public IQueryable<Request> GetRequestsByCreated(Guid createdBy)
        {
            // Loads StatusHistory without each entry's Status, so Status navigations on these rows
            // are not populated by this query.
            return _context.Requests.Include(x => x.StatusHistory).Where(x => x.CreatedBy == createdBy);
        }

        public async Task<IEnumerable<RequestQueryModel>> GetRequestQueryModel(Guid requestId, IEnumerable<Guid> userIds, List<Guid> statusIds, string search, bool hasConfidentialPermission = false)
        {
            return await _queries.GetRequestAsync(requestId, userIds, statusIds, search, hasConfidentialPermission);
        }

        /// <summary>
        /// Forwards every argument unchanged, including defaults such as page 1 with 10 items
        /// sorted by submission date ascending.
        /// </summary>
        public async Task<PaginatedRequestResult> GetRequestQueryModels(IEnumerable<Guid> userIds, List<Guid> statusId, string search, bool hasConfidentialPermission = false, int page = 1, int items = 10, StaffRequestsColumns sort = StaffRequestsColumns.SubmissionDate, SortDirection direction = SortDirection.Ascending, bool hasProcessingDeadline = false, List<Guid> excludedIds = null, List<Guid> locationIds = null, Dictionary<Guid, string> statusTranslations = null, string anonymousTranslation = "Anonymous")
        {
            return await _queries.GetRequestsAsync(userIds, statusId, search, hasConfidentialPermission, page, items, sort, direction, hasProcessingDeadline, excludedIds, locationIds, statusTranslations, anonymousTranslation);
        }

        public async Task<List<Guid>> GetRequestIdsQueryModels(IEnumerable<Guid> userIds, List<Guid> statusId, string search, bool hasConfidentialPermission = false, List<Guid> locationIds = null, string anonymousTranslation = "Anonymous")
        {
            return await _queries.GetRequestsIdsAsync(userIds, statusId, search, hasConfidentialPermission, locationIds, anonymousTranslation);
        }

        public async Task<IEnumerable<InmateRequestQueryModel>> GetInmateRequestQueryModels(Guid id)
        {
            return await _queries.GetInmateRequestsAsync(id);
        }

        /// <summary>
        /// By default this bypasses any global query filters, so it can return requests that
        /// filtered queries hide; pass false to keep them. Returns null when no request has the id.
        /// </summary>
        public async Task<Request> GetRequestAsync(Guid requestId, bool isIgnoreQueryFilters = true)
        {
            IQueryable<Request> requests = _context.Requests
                .Include(x => x.Category)
                .Include(x => x.Responses)
                .Include(x => x.RequestAttachments)
                .Include(x => x.WorkflowResponses)
                .Include(x => x.StatusHistory).ThenInclude(x => x.Status)
                .Where(x => x.RequestId == requestId);
            if (isIgnoreQueryFilters)
            {
                requests = requests.IgnoreQueryFilters();
            }
            return await requests.FirstOrDefaultAsync(x => x.RequestId == requestId);
        }

        /// <summary>
        /// Always bypasses query filters and loads the deepest graph here. Submissions is included
        /// twice so both branches under AdditionalFields load: options with their child field, and
        /// the parent option. The result is tracked.
        /// </summary>
        public async Task<Request> GetAsync(Guid requestId)
        {
            return await _context.Requests
                .Include(x => x.RequestAttachments)
                .Include(x => x.WorkflowResponses)
                .Include(x => x.Category).ThenInclude(x => x.ParentCategory)
                .Include(x => x.StatusHistory).ThenInclude(x => x.Status)
                .Include(x => x.Responses)
                .Include(x => x.CurrentStatus)
                .Include(x => x.Submissions).ThenInclude(x => x.AdditionalFields).ThenInclude(f => f.AdditionalFieldsOptions).ThenInclude(a=>a.ChildAdditionalField)
                .Include(x => x.Submissions).ThenInclude(x => x.AdditionalFields).ThenInclude(x => x.ParentOption)
                .Include(r => r.WorkflowResponses)
                .IgnoreQueryFilters().FirstOrDefaultAsync(x => x.RequestId == requestId);
        }

        public IQueryable<Request> GetRequests(Guid categoryId)
        {   
            // Untracked like GetRequests, with Category loaded as well.
            return _context.Requests.Where(x => x.CategoryId == categoryId).Include(x => x.StatusHistory).ThenInclude(x => x.Status).Include(x => x.Category).AsNoTracking();
        }

        /// <summary>
        /// AddAsync only stages the insert; the returned id is whatever RequestId the entity holds
        /// after being added, and the row exists only after a save.
        /// </summary>
        public async Task<Guid> Create(Request entity)
        {
            await _context.Requests.AddAsync(entity);
            return entity.RequestId;
        }

        /// <summary>
        /// Filters on CategoryId even though the parameter is named for a subcategory, so any
        /// category id works.
        /// </summary>
        public IQueryable<AdditionalField> GetAllAdditionalFieldByCategoryId(Guid subcategoryId)
        {
            return _context.AdditionalFields
                            .Include(f => f.AdditionalFieldsOptions).ThenInclude(a=>a.ChildAdditionalField)
                            .Where(f => f.CategoryId == subcategoryId);
        }

        public void Update(Request entity)
        {
            // Update marks the entity and the entities reachable from it as modified, which lets
            // untracked results from the no-tracking queries be saved.
            _context.Update(entity);
        }

        public void UpdateRange(List<Request> entities)
        {
            _context.UpdateRange(entities);
        }

        public void Delete(Request entity)
        {
            _context.Remove(entity);
        }

        public T OriginalValues<T>(T t) where T : class
        {
            // Builds a new instance from the values the context recorded when it began tracking,
            // so edits made since then are absent; CurrentValues gives the edited counterpart.
            return _context.Entry(t).OriginalValues.ToObject() as T;
        }

        public T CurrentValues<T>(T t) where T : class
        {
            return _context.Entry(t).CurrentValues.ToObject() as T;
        }

        /// <summary>
        /// Picks requests whose current status is Closed and whose ModifiedDate is strictly earlier
        /// than the cutoff; filters are bypassed so hidden requests are purged too. Responses and
        /// StatusHistory are loaded so they are tracked with the request when it is removed.
        /// </summary>
        public IQueryable<Request> GetRequestsToDelete(DateTime timeConstant)
        {
            return _context.Requests.Include(e => e.Responses).Include(e => e.StatusHistory).Where
                                   (e => e.CurrentStatusId == StatusHelper.StatusIdDict[StatusHelper.RequestStatus.Closed]
                                   && e.ModifiedDate < timeConstant)
                                   .IgnoreQueryFilters();
        }

        public void DeleteRequests(List<Request> requests)
        {
            _context.Requests.RemoveRange(requests);
        }

        public IQueryable<AuditEntry> GetAuditLogToDelete(DateTime timeConstant)
        {
            // Strictly earlier than the cutoff, so an entry issued exactly at it is kept.
            return _context.AuditLogs.Where(a => a.IssuedTime < timeConstant);
        }

        public void DeleteAuditLog(List<AuditEntry> auditLogs)
        {
            _context.AuditLogs.RemoveRange(auditLogs);
        }

        public IQueryable<AdditionalFieldOption> GetOptionsByFieldIds(List<Guid> fieldIds)
        {
            return _context.AdditionalFieldOptions.Where(a => fieldIds.Contains(a.AdditionalFieldId));
        }

        /// <summary>
        /// Requests without any workflow response are dropped, so the result can hold fewer
        /// requests than the ids given.
        /// </summary>
        public async Task<List<Request>> GetRequestWithWorkflows(IEnumerable<Guid> requestIds)
        {
            return await _context.Requests.Include(r => r.WorkflowResponses)
                .Where(r => requestIds.Contains(r.RequestId) && r.WorkflowResponses.Any()).ToListAsync();
        }

        public async Task<List<Request>> GetRequestWithWorkflowsQuery(IEnumerable<Guid> requestIds)
        {
            return await _queries.GetRequestWithWorkflowsQuery(requestIds);
        }

        public async Task<List<Request>> GetRequestWithDistGroupQuery(IEnumerable<Guid> requestIds)
        {
            return await _queries.GetRequestWithDistGroupQuery(requestIds);
        }

        public async Task<List<UserRequestQuota>> GetUserRequestQuotas(IEnumerable<Guid> supervisedUserIds)
        {
            return await _context.RequestQuotas.Where(u => supervisedUserIds.Contains(u.UserId)).ToListAsync();
        }

        public IQueryable<Request> GetRequestUpdateLocations(Guid userId)
        {
            return _context.Requests.Include(r => r.StatusHistory)
                .Include(r => r.Category).ThenInclude(c => c.Locations).Include(r => r.Category).ThenInclude(c => c.Groups)
                .Where(r => r.CreatedBy == userId);
        }

        /// <summary>
        /// Selects New or In Progress requests whose category deadline, counted in days from
        /// creation, falls at or before the coming midnight, that is, due today or overdue. Created
        /// today at 10:00 with a one-day deadline gives tomorrow 10:00, later than midnight, so it
        /// is excluded; created yesterday at 10:00 gives today 10:00, so it is included.
        /// DateTime.Today is local time.
        /// </summary>
        public IQueryable<Request> GetRequestsDueToProcess()
        {
            DateTime tomorrow = DateTime.Today.AddDays(1);
            return _context.Requests
                .Include(x => x.StatusHistory)
                .ThenInclude(x => x.Status)
                .Include(x => x.CurrentStatus)
                .Include(x => x.Responses)
                .Include(x => x.WorkflowResponses)
                .AsNoTracking()
                .Where(x => x.Category.ProcessingDeadline != null)
                .Where(x => x.CurrentStatusId == StatusHelper.StatusIdDict[StatusHelper.RequestStatus.New] ||
                x.CurrentStatusId == StatusHelper.StatusIdDict[StatusHelper.RequestStatus.InProgress])
                .Where(x => x.CreatedDate.AddDays((double)x.Category.ProcessingDeadline) <= tomorrow);
        }

        public async Task<List<Request>> UpdateRequestsAssignToStaff(Guid staffId)
        {
            // Both statuses are looked up by exact name, so they must exist under these names.
            var newStatusId = _context.Statuses.Where(x => x.Name.Equals("New")).FirstOrDefault().StatusId;
            var inProgressStatusId = _context.Statuses.Where(x => x.Name.Equals("In Progress")).FirstOrDefault().StatusId;
            // Only In Progress requests assigned to this staff member are reset; New ones still
            // assigned to them are left as they are.
            var requests = await _context.Requests.Where(x => x.AssignedTo == staffId && x.CurrentStatusId == inProgressStatusId).ToListAsync();
            requests.ForEach(x =>
            {
                x.CurrentStatusId = newStatusId;
                x.AssignedTo = null;
                x.AssignedDateTime = null;
                x.AssignedToName = null;
            });
            // Saves at once rather than waiting for UnitOfWork, so any other change already staged
            // on the shared context is committed here too.
            await _context.SaveChangesAsync();
            return requests;
        }

        public async Task<List<Request>> GetRequestsWithActivitiesAndStatusAsync(IEnumerable<Guid> requestIds)
        {
            return await _queries.GetRequestsWithActivitiesStatusAndWorkflowsQuery(requestIds);
        }

        public IQueryable<ActivityLog> GetAssignedDistGroupLogs(Guid requestId)
        {
            // Compares the stored int with the enum's value and returns the newest distribution
            // group assignments first, untracked.
            return _context.ActivityLogs.Where(x => x.RequestId == requestId && x.Action == (int)Entities.Auditing.Action.Assigned && x.AssignedToType == AssignTypeEnum.DistributionGroup).AsNoTracking().OrderByDescending(x => x.CreatedDate);
        }

        public IQueryable<SupportedFileType> GetSupportedFileType()
        {
            return _context.SupportedFileTypes;
        }

        public async Task<int> GetMaxFriendlyIdAsync()
        {
            // MaxAsync on FriendlyId taken as nullable gives null when there are no requests, so
            // the first caller gets 0. Deleted requests keep their friendly ids, so they count too.
            return await _context.Requests.IgnoreQueryFilters().MaxAsync(x => (int?)x.FriendlyId) ?? 0;
        }
    }
}

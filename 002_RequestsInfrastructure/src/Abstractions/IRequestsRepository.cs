/*
 * Declares data access for requests and their related records: lookups by id, composable queries,
 * filtered and paged staff listings, and create, update and delete calls. Methods returning
 * IQueryable run nothing until a caller enumerates them, while Task-returning methods hand back
 * finished results. The UnitOfWork property exposes the save calls, and Update, UpdateRange,
 * Delete and DeleteRequests return nothing of their own. It also reaches related data such as
 * additional fields and their options, audit entries, activity logs, user quotas and supported
 * file types.
 */
using System;
using System.Collections.Generic;
using Requests.Infrastructure.Entities;
using System.Linq;
using System.Threading.Tasks;
using Requests.Infrastructure.Models;
using Requests.Infrastructure.Queries;
using Requests.Infrastructure.Models.Enums;

namespace Requests.Infrastructure.Abstractions
{
    public interface IRequestsRepository
    {

        /// <summary>
        /// Gives access to the save calls; the void mutators below report no outcome themselves.
        /// </summary>
        IUnitOfWork UnitOfWork { get; }

        Task<Request> GetAsync(Guid requestId);

        /// <summary>
        /// Unlike GetAsync this takes a flag, which is true when a caller leaves it out.
        /// </summary>
        Task<Request> GetRequestAsync(Guid requestId, bool isIgnoreQueryFilters = true);

        IQueryable<Request> GetRequests(Guid categoryId);

        Task<IEnumerable<InmateRequestQueryModel>> GetInmateRequestQueryModels(Guid id);

        /// <summary>
        /// Takes one requestId alongside the user, status and search filters; the confidentiality
        /// flag is false unless passed.
        /// </summary>
        Task<IEnumerable<RequestQueryModel>> GetRequestQueryModel(
            Guid requestId, IEnumerable<Guid> userIds, List<Guid> statusId, string search, bool hasConfidentialPermission = false);

        /// <summary>
        /// Called with only the first three arguments, it returns page 1 of 10 items sorted by
        /// SubmissionDate ascending, with no processing-deadline filter, null excludedIds,
        /// locationIds and statusTranslations, and "Anonymous" as anonymousTranslation.
        /// </summary>
        Task<PaginatedRequestResult> GetRequestQueryModels(IEnumerable<Guid> userIds, List<Guid> statusId, string search, bool hasConfidentialPermission = false, int page = 1, int items = 10, StaffRequestsColumns sort = StaffRequestsColumns.SubmissionDate, SortDirection direction = SortDirection.Ascending, bool hasProcessingDeadline = false, List<Guid> excludedIds = null, List<Guid> locationIds = null, Dictionary<Guid, string> statusTranslations = null, string anonymousTranslation = "Anonymous");

        /// <summary>
        /// Shares the filters of GetRequestQueryModels but has no paging, sorting, deadline,
        /// exclusion or status translation parameters, and yields ids only.
        /// </summary>
        Task<List<Guid>> GetRequestIdsQueryModels(IEnumerable<Guid> userIds, List<Guid> statusId, string search, bool hasConfidentialPermission = false, List<Guid> locationIds = null, string anonymousTranslation = "Anonymous");

        /// <summary>
        /// IQueryable results let callers add Where, OrderBy or Skip clauses that join the same
        /// query before it runs.
        /// </summary>
        IQueryable<Request> GetRequests();

        IQueryable<Request> GetRequestsByCategoryIds(List<Guid> categoryIds);

        Task<Guid> Create(Request entity);

        IQueryable<AdditionalField> GetAllAdditionalFieldByCategoryId(Guid subcategoryId);

        void Update(Request entity);

        void UpdateRange(List<Request> entities);

        void Delete(Request entity);

        /// <summary>
        /// Get the original values of an entity before any changes made.
        /// </summary>
        T OriginalValues<T>(T t) where T : class;

        /// <summary>
        /// Get the current value of the changes made for the entity. 
        /// </summary>
        T CurrentValues<T>(T t) where T : class;

        IQueryable<Request> GetRequestsByCreated(Guid createdBy);

        /// <summary>
        /// Get all requests to be deleted
        /// </summary>
        IQueryable<Request> GetRequestsToDelete(DateTime timeConstant);

        void DeleteRequests(List<Request> requests);

        /// <summary>
        /// Get the auditing logs to be cleared.
        /// </summary>
        IQueryable<Requests.Infrastructure.Entities.Auditing.AuditEntry> GetAuditLogToDelete(DateTime timeConstant);

        /// <summary>
        /// For deleting purposes
        /// </summary>
        void DeleteAuditLog(List<Requests.Infrastructure.Entities.Auditing.AuditEntry> auditLogs);

        IQueryable<AdditionalFieldOption> GetOptionsByFieldIds(List<Guid> fieldIds);

        /// <summary>
        /// Same signature as GetRequestWithWorkflowsQuery; both return a finished list for the
        /// given ids.
        /// </summary>
        Task<List<Request>> GetRequestWithWorkflows(IEnumerable<Guid> requestIds);

        Task<List<Request>> GetRequestWithWorkflowsQuery(IEnumerable<Guid> requestIds);

        Task<List<UserRequestQuota>> GetUserRequestQuotas(IEnumerable<Guid> supervisedUserIds);

        IQueryable<Request> GetRequestUpdateLocations(Guid userId);

        IQueryable<Request> GetRequestsDueToProcess();

        Task<List<Request>> UpdateRequestsAssignToStaff(Guid staffId);

        IQueryable<SupportedFileType> GetSupportedFileType();
        
        /// <summary>
        /// Returns one int rather than a query.
        /// </summary>
        Task<int> GetMaxFriendlyIdAsync();

        Task<List<Request>> GetRequestWithDistGroupQuery(IEnumerable<Guid> requestIds);

        Task<List<Request>> GetRequestsWithActivitiesAndStatusAsync(IEnumerable<Guid> requestIds);

        IQueryable<ActivityLog> GetAssignedDistGroupLogs(Guid requestId);
    }
}

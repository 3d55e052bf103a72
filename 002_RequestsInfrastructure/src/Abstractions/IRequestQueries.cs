/*
 * Declares the read side for requests: lists for one inmate, lookup of one request, paged staff
 * lists, id-only lists, and three loaders that return Request entities with related data for a set
 * of ids. The filter arguments repeat across methods: user ids, status ids, search text, the
 * confidential permission flag and location ids. A caller can therefore get ids from
 * GetRequestsIdsAsync and then load full entities for them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Requests.Infrastructure.Entities;
using Requests.Infrastructure.Models;
using Requests.Infrastructure.Models.Enums;
using Requests.Infrastructure.Queries;

namespace Requests.Infrastructure.Abstractions
{
    /// <summary>
    /// Read-only SQL queries over requests, run outside the EF context.
    /// </summary>
    public interface IRequestQueries
    {
        Task<IEnumerable<InmateRequestQueryModel>> GetInmateRequestsAsync(Guid userId);

        Task<IEnumerable<RequestQueryModel>> GetRequestAsync(Guid requestId, IEnumerable<Guid> userIds, List<Guid> statusIds, string search, bool hasConfidentialPermission = false);

        /// <summary>
        /// With the defaults this returns page 1 of 10 items, sorted by submission date in
        /// ascending order; anonymousTranslation defaults to the text Anonymous.
        /// </summary>
        Task<PaginatedRequestResult> GetRequestsAsync(IEnumerable<Guid> userIds, List<Guid> statusIds, string search, bool hasConfidentialPermission = false, int page = 1, int items = 10, StaffRequestsColumns sort = StaffRequestsColumns.SubmissionDate, SortDirection direction = SortDirection.Ascending, bool hasProcessingDeadline = false, List<Guid> excludedIds = null, List<Guid> locationIds = null, Dictionary<Guid, string> statusTranslations = null, string anonymousTranslation = "Anonymous");

        Task<List<Guid>> GetRequestsIdsAsync(IEnumerable<Guid> userIds, List<Guid> statusIds, string search, bool hasConfidentialPermission = false, List<Guid> locationIds = null, string anonymousTranslation = "Anonymous");

        Task<List<Request>> GetRequestWithWorkflowsQuery(IEnumerable<Guid> requestIds);

        Task<List<Request>> GetRequestWithDistGroupQuery(IEnumerable<Guid> requestIds);

        Task<List<Request>> GetRequestsWithActivitiesStatusAndWorkflowsQuery(IEnumerable<Guid> requestIds);
    }
}

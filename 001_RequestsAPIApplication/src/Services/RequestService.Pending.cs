using Requests.API.Application.Models;
using Requests.API.Application.Models.Commands;
using Requests.Infrastructure.Entities;
using Requests.Infrastructure.Models.Enums;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static Requests.API.Application.Models.RequestFilter;
using EntityLinkWithNewsModels = Requests.API.Application.Models.EntityLinkWithNewsModels;

namespace Requests.API.Application.Services
{
    // TEMPORARY: members not written yet. Each helper deletes the lines of the members it writes.
    public partial class RequestService
    {
        public Task<RequestModel> GetRequestById(Guid id, Guid userId, List<Guid> staffLocIds, string userRole = "staff", bool hasConfidentialPermission = false) => throw new System.NotImplementedException();
        public Task<Guid?> CreateRequest(CreateRequestModel request, Guid? userId, Guid? locationId) => throw new System.NotImplementedException();
        public Task<bool> DeleteRequest(Guid id, Guid userId) => throw new System.NotImplementedException();
        public Task<bool> CancelRequest(Guid id, Guid userId) => throw new System.NotImplementedException();
        public Task<CategorizedPagingModel> GetRequestsStaff(Guid categoryId, Guid userId, int page = 1, int items = 10, string search = "") => throw new System.NotImplementedException();
        public Task<InmateRequestsPagingModel> GetRequestsInmate(Guid userId, Guid locationId, ERequestFilter? filter, string search = "", int page = 1, int items = 10, InmateRequestsColumns sort = InmateRequestsColumns.SubmissionDate, SortDirection direction = SortDirection.Ascending, bool showClosedRequests = false) => throw new System.NotImplementedException();
        public Task<PagingModel<RequestModel>> GetRequestsStaff(List<Guid> staffLocIds, List<Guid> locationIds, Guid userId, bool hasConfidentialPermission = false, int page = 1, int items = 10, string search = "", ERequestFilter filter = ERequestFilter.AllActive, StaffRequestsColumns sort = StaffRequestsColumns.SubmissionDate, SortDirection direction = SortDirection.Ascending, bool hasProcessingDeadline = true) => throw new System.NotImplementedException();
        public Task<ResponseModel> GetResponseById(Guid id, bool viewForInmate = false) => throw new System.NotImplementedException();
        public Task<Guid?> CreateResponse(Guid requestId, CreateResponseModel response, Guid userId, bool hasConfidentialPermission) => throw new System.NotImplementedException();
        public Task<PagingModel<ResponseModel>> GetResponses(Guid requestId, Guid userId, bool viewByInmate, int page = 1, int items = 10, string search = "") => throw new System.NotImplementedException();
        public IEnumerable<StatusModel> GetStatuses(Guid userId, bool isEdit = false) => throw new System.NotImplementedException();
        public Task<StatusHistoryPagingModel> GetStatusChanges(Guid requestId, int page = 1, int items = 10, string search = "", StatusChangeColumns sort = StatusChangeColumns.Date, SortDirection direction = SortDirection.Descending) => throw new System.NotImplementedException();
        public Task<Guid?> CreateStatusChange(Guid id, StatusChangeModel statsuChange, Guid userId) => throw new System.NotImplementedException();
        public Task<bool> AssignRequest(Guid id, AssignTypeEnum assignType, Guid assignToId, Guid userId, string assignNote = null) => throw new System.NotImplementedException();
        public Task<bool> UpdateAnonymityAsync(Guid id, bool isAnonymous, Guid userId) => throw new System.NotImplementedException();
        public Task<bool> UnassignRequest(Guid requestId, Guid userId) => throw new System.NotImplementedException();
        public Task<bool> UpdateConfidential(Guid id, bool isConfidential, Guid userId) => throw new System.NotImplementedException();
        public Task<PagingModel<TimelineModel>> GetTimeline(Guid userId, Guid requestId, int page, int items) => throw new System.NotImplementedException();
        public Task<bool> CloseInmateRequests(Guid userId, Guid inmateId) => throw new System.NotImplementedException();
        public Task<bool> ApproveWorkflowRequest(Guid requestId, Guid userId, StaffResponseWorkflowModel model, bool hasConfidentialPermission) => throw new System.NotImplementedException();
        public Task<bool> RejectWorkflowResponse(Guid workflowId, Guid userId, CreateResponseModel model, bool hasConfidentialPermission) => throw new System.NotImplementedException();
        public Task<bool> HandleUpdateInmateRequest(Guid staffUserId, RequestLocationModel model) => throw new System.NotImplementedException();
        public Task<List<Request>> UpdateRequestsAssignToStaff(Guid staffId) => throw new System.NotImplementedException();
        public Task DeleteDataOfOffboardedUser(Guid staffUserId, Guid inmateUserId) => throw new System.NotImplementedException();
        public Task<List<Guid>> GetDefaultLocations(Guid userId) => throw new System.NotImplementedException();
        public Task<bool> SetDefaultLocations( Guid userId, List<Guid> locationIds ) => throw new System.NotImplementedException();
    }
}

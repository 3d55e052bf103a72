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
        public Task<bool> DeleteRequest(Guid id, Guid userId) => throw new System.NotImplementedException();
        public Task<bool> CancelRequest(Guid id, Guid userId) => throw new System.NotImplementedException();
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

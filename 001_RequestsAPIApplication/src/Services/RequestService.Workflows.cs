using Microsoft.EntityFrameworkCore;
using Requests.API.Application.Abstractions;
using Requests.API.Application.Exceptions;
using Requests.API.Application.Extensions;
using Requests.API.Application.Mappings;
using Requests.API.Application.Models;
using Requests.Infrastructure.Entities;
using Requests.Infrastructure.Models.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Requests.Infrastructure.Entities.StatusHelper;

namespace Requests.API.Application.Services
{
    /// <summary>
    /// Workflow steps, the timeline, cancelling, deleting and closing requests, and staff's default locations.
    /// </summary>
    public partial class RequestService
    {
        /// <summary>
        /// Staff's soft delete; false for a request still open.
        /// </summary>
        public async Task<bool> DeleteRequest(Guid id, Guid userId)
        {
            var request = await FindRequestAsync(id);
            if (OpenStatusIds.Contains(request.CurrentStatusId)) return false;
            request.IsDeleted = true;
            request.DeletedBy = userId;
            request.DeletedDate = DateTime.Now;
            return await _requestsRepository.UnitOfWork.SaveEntitiesAsync();
        }

        /// <summary>
        /// The inmate cancels an open request of their own; someone else's is not found.
        /// </summary>
        public async Task<bool> CancelRequest(Guid id, Guid userId)
        {
            var request = await FindRequestAsync(id);
            if (request.CreatedBy != userId)
            {
                throw new NotFoundException(_stringResourceService.GetResource().GetLocalizedString("Request not found"));
            }
            if (!OpenStatusIds.Contains(request.CurrentStatusId)) return false;
            await AddRequestStatusChangeAsync(request, new StatusChangeModel { StatusId = StatusIdDict[RequestStatus.Cancelled] }.MapStatusChangeFromModel(userId), userId);
            return await _requestsRepository.UnitOfWork.SaveEntitiesAsync();
        }

        /// <summary>
        /// Status changes, staff notes and workflow notes, oldest first.
        /// </summary>
        public async Task<PagingModel<TimelineModel>> GetTimeline(Guid userId, Guid requestId, int page, int items)
        {
            var request = await FindRequestAsync(requestId);
            var notes = (await _activityLogRepository.GetActivityByRequestId(requestId, Enum.GetValues<ActivitiesAsEnum>().ToList()))
                .Where(a => !string.IsNullOrEmpty(a.AssignNote)).ToList();
            var workflowNotes = request.WorkflowResponses.Where(w => w.RespondedBy.HasValue && !string.IsNullOrEmpty(w.StaffNote)).ToList();
            var getUser = await UsersByIdAsync(request.StatusHistory.Select(s => s.CreatedBy).Concat(notes.Select(n => (Guid?)n.CreatedBy)).Concat(workflowNotes.Select(w => w.RespondedBy)));

            var entries = request.StatusHistory.ToTimelineModels(getUser, _stringResourceService.GetResource())
                .Concat(notes.Select(n => n.ToStaffAssignNoteTimelineModel(getUser)))
                .Concat(workflowNotes.Select(w => w.ToStaffNoteTimelineModel(getUser)))
                .OrderBy(t => t.CreatedDate).ToList();
            if (page < 1) page = 1;
            if (items < 1) items = 10;
            return entries.Skip((page - 1) * items).Take(items).ToPagingModel(page, items, entries.Count);
        }

        /// <summary>
        /// Closes the inmate's open requests; userId is empty for the integration client.
        /// </summary>
        public async Task<bool> CloseInmateRequests(Guid userId, Guid inmateId)
        {
            await CloseRequestsAsync(await _requestsRepository.GetRequestsByCreated(inmateId).Where(r => OpenStatusIds.Contains(r.CurrentStatusId)).ToListAsync(),
                userId, ActivitiesAsEnum.CloseWithoutResponse);
            return await _requestsRepository.UnitOfWork.SaveEntitiesAsync();
        }

        public async Task<bool> ApproveWorkflowRequest(Guid requestId, Guid userId, StaffResponseWorkflowModel model, bool hasConfidentialPermission) =>
            await AnswerWorkflowStepAsync(await FindRequestAsync(requestId), model.WorkflowId, userId, true, model.StaffNote, model.ResponseBody, hasConfidentialPermission);

        public async Task<bool> RejectWorkflowResponse(Guid workflowId, Guid userId, CreateResponseModel model, bool hasConfidentialPermission) =>
            await AnswerWorkflowStepAsync(await FindRequestAsync(model.RequestId), workflowId, userId, false, model.StaffNote, model.ResponseBody, hasConfidentialPermission);

        /// <summary>
        /// The open requests of an inmate who moved go to the new location; those whose subcategory is not open to the
        /// inmate there are closed.
        /// </summary>
        public async Task<bool> HandleUpdateInmateRequest(Guid staffUserId, RequestLocationModel model)
        {
            var locationIds = (await _locationsService.GetParentTreeLocation(new List<Guid> { model.LocationId })).Select(l => l.LocationId).ToList();
            var groupIds = await _usersService.GetGroupsByInmateIds(new List<Guid> { model.InmateId });
            // Filters ignored, so that requests under an earlier (deleted) version of their subcategory come too.
            var requests = await _requestsRepository.GetRequestUpdateLocations(model.InmateId).Include(r => r.Category).ThenInclude(c => c.Individuals)
                .IgnoreQueryFilters().Where(r => !r.IsDeleted && OpenStatusIds.Contains(r.CurrentStatusId)).ToListAsync();
            requests.ForEach(r => r.LocationId = model.LocationId);

            var closing = requests.Where(r => !(r.Category.IsSelectedAllInmate || r.Category.Locations.Any(l => locationIds.Contains(l.LocationId))
                || r.Category.Groups.Any(g => groupIds.Contains(g.GroupId)) || r.Category.Individuals.Any(i => i.UserId == model.InmateId))).ToList();
            await CloseRequestsAsync(closing, staffUserId, ActivitiesAsEnum.CloseByLocationUpdated);
            await _requestsRepository.UnitOfWork.SaveEntitiesAsync();
            foreach (var request in closing) await NotifyRequestInmateAsync(request, request.Category.Name, null);
            return true;
        }

        public Task<List<Request>> UpdateRequestsAssignToStaff(Guid staffId) => _requestsRepository.UpdateRequestsAssignToStaff(staffId);

        /// <summary>
        /// The inmate's requests, deleted ones too, go with everything under them; then their files.
        /// </summary>
        public async Task DeleteDataOfOffboardedUser(Guid staffUserId, Guid inmateUserId)
        {
            var requests = await _requestsRepository.GetRequestsByCreated(inmateUserId).Include(r => r.RequestAttachments).IgnoreQueryFilters().ToListAsync();
            var fileIds = requests.SelectMany(r => r.RequestAttachments.Select(a => a.FileId)).Concat(requests.Where(r => r.FileId.HasValue).Select(r => r.FileId.Value)).ToList();
            _requestsRepository.DeleteRequests(requests);
            await _requestsRepository.UnitOfWork.SaveEntitiesAsync();
            if (fileIds.Any()) await _fileStorageService.DeleteFiles(fileIds);
        }

        public async Task<List<Guid>> GetDefaultLocations(Guid userId) =>
            (await _userDefaultLocationRepository.GetByUserIdAsync(userId))?.LocationIds.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(Guid.Parse).ToList()
                ?? new List<Guid>();

        public async Task<bool> SetDefaultLocations(Guid userId, List<Guid> locationIds)
        {
            var entity = await _userDefaultLocationRepository.GetByUserIdAsync(userId);
            if (entity == null) _userDefaultLocationRepository.Add(entity = new UserDefaultLocation { UserId = userId });
            entity.LocationIds = string.Join(",", locationIds ?? new List<Guid>());
            return await _userDefaultLocationRepository.UnitOfWork.SaveEntitiesAsync();
        }

        /// <summary>
        /// Answers the step in turn (the lowest unanswered one of an open request) for a member of its distribution group,
        /// with an optional response to the inmate. A rejection closes the request; the last approval approves it.
        /// </summary>
        private async Task<bool> AnswerWorkflowStepAsync(Request request, Guid workflowId, Guid userId, bool approve, string staffNote, string responseBody, bool hasConfidentialPermission)
        {
            var resource = _stringResourceService.GetResource();
            if (request.IsConfidential && !hasConfidentialPermission)
            {
                throw new ConflictException(resource.GetLocalizedString("Request is confidential"));
            }
            var workflow = request.WorkflowResponses.FirstOrDefault(w => w.Id == workflowId) ?? throw new NotFoundException(resource.GetLocalizedString("Workflow not found"));
            if (request.CurrentStatus.IsClosed || workflow != request.WorkflowResponses.Where(w => w.Status == WorkflowStatus.None).OrderBy(w => w.Step).FirstOrDefault())
            {
                throw new ConflictException(resource.GetLocalizedString("Workflow step is not open"));
            }
            if (!await _usersService.CheckStaffInDistributionGroup(workflow.GroupId))
            {
                throw new ConflictException(resource.GetLocalizedString("Not a member of the workflow group"));
            }

            var now = DateTime.Now;
            workflow.Status = approve ? WorkflowStatus.Approved : WorkflowStatus.Rejected;
            workflow.RespondedBy = userId;
            workflow.RespondedAt = now;
            workflow.StaffNote = staffNote;
            await _activityLogRepository.AddActivityLogAsync(new ActivityLog
            {
                RequestId = request.RequestId, CreatedDate = now, CreatedBy = userId, Action = approve ? ActivitiesAsEnum.Approve : ActivitiesAsEnum.Reject
            });
            Trigger? trigger = null;
            if (!string.IsNullOrWhiteSpace(responseBody))
            {
                var response = RequestMappings.MapResponseFromModel(request.RequestId, new CreateResponseModel { ResponseBody = responseBody }, userId);
                response.CreatedBy = userId;
                await _responseRepository.Create(response);
                trigger = Trigger.Response;
            }
            if (!approve || request.WorkflowResponses.All(w => w.Status != WorkflowStatus.None))
            {
                var statusId = StatusIdDict[approve ? RequestStatus.Approved : RequestStatus.Rejected];
                await AddRequestStatusChangeAsync(request, new StatusChangeModel { StatusId = statusId }.MapStatusChangeFromModel(userId), userId);
                trigger = StatusTriggers[statusId];
            }
            request.ModifiedBy = userId;
            request.ModifiedDate = now;
            await _requestsRepository.UnitOfWork.SaveEntitiesAsync();
            await NotifyRequestInmateAsync(request, request.Category.Name, trigger);
            return true;
        }

        private async Task CloseRequestsAsync(IEnumerable<Request> requests, Guid userId, ActivitiesAsEnum action)
        {
            foreach (var request in requests)
            {
                await AddRequestStatusChangeAsync(request, new StatusChangeModel { StatusId = StatusIdDict[RequestStatus.Closed] }.MapStatusChangeFromModel(userId), userId);
                await _activityLogRepository.AddActivityLogAsync(new ActivityLog { RequestId = request.RequestId, CreatedDate = DateTime.Now, CreatedBy = userId, Action = action });
            }
        }
    }
}

using Microsoft.EntityFrameworkCore;
using Requests.API.Application.Abstractions;
using Requests.API.Application.Exceptions;
using Requests.API.Application.Extensions;
using Requests.API.Application.Mappings;
using Requests.API.Application.Models;
using Requests.API.Application.Models.Users;
using Requests.Infrastructure.Entities;
using Requests.Infrastructure.Models.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Requests.API.Application.Authorization.Constants;
using static Requests.API.Application.Models.RequestFilter;
using static Requests.Infrastructure.Entities.StatusHelper;

namespace Requests.API.Application.Services
{
    /// <summary>
    /// Creating, listing, reading, assigning and answering requests, and their statuses.
    /// </summary>
    public partial class RequestService
    {
        /// <summary>
        /// The statuses whose setting sends the inmate a system message.
        /// </summary>
        private static readonly Dictionary<Guid, Trigger> StatusTriggers = new Dictionary<Guid, Trigger>
        {
            [StatusIdDict[RequestStatus.InProgress]] = Trigger.InProgress,
            [StatusIdDict[RequestStatus.Approved]] = Trigger.Approved,
            [StatusIdDict[RequestStatus.Rejected]] = Trigger.Rejected
        };

        public async Task<RequestModel> GetRequestById(Guid id, Guid userId, List<Guid> staffLocIds, string userRole = "staff", bool hasConfidentialPermission = false)
        {
            var request = await FindRequestAsync(id);
            var isStaff = userRole == Role.staff;
            // Staff see it when it passes the query's creator and confidentiality filters, which also bring its activity log.
            var visible = isStaff ? (await _requestsRepository.GetRequestQueryModel(id, await InmateIdsInLocationsAsync(staffLocIds), new List<Guid>(), string.Empty, hasConfidentialPermission)).FirstOrDefault() : null;
            if (isStaff ? visible == null : request.CreatedBy != userId)
            {
                throw new NotFoundException(_stringResourceService.GetResource().GetLocalizedString("Request not found"));
            }
            request.Activities = visible?.ActivityLogs;

            // The step in progress, as the staff list works it out: after the highest answered step, unless that
            // one was the last or was rejected.
            var workflows = request.WorkflowResponses.OrderBy(w => w.Step).ToList();
            var answered = workflows.LastOrDefault(w => w.Status != WorkflowStatus.None);
            var currentStep = answered == null ? workflows.FirstOrDefault()
                : answered.Status == WorkflowStatus.Rejected || answered == workflows.Last() ? answered : workflows.FirstOrDefault(w => w.Step == answered.Step + 1);

            var activities = request.Activities ?? new List<ActivityLog>();
            var groups = await _usersService.GetDistGroupsName(workflows.Select(w => w.GroupId).Concat(activities.Select(a => a.AssignedToId ?? Guid.Empty))
                .Append(request.DistributionGroupIdAssignedTo ?? Guid.Empty).Distinct(), true);
            var getUser = await UsersByIdAsync(new[] { request.CreatedBy, request.ModifiedBy, request.AssignedTo }.Concat(request.Responses.Select(r => r.CreatedBy))
                .Concat(activities.SelectMany(a => new[] { a.CreatedBy, a.AssignedToId })).Concat(workflows.Select(w => w.RespondedBy)));

            var submissions = request.Submissions.Select(s => s.AdditionalFields.ToSubmissionModel(s.Answer, s.AdditionalFields.AdditionalFieldsOptions.ToList())).ToList();
            submissions.ForEach(s => s.LogicBranch = submissions.FirstOrDefault(b => b.IsLogicBranch && b.ParentAdditionalFieldId == s.AdditionalId));
            var respondents = workflows.Where(w => w.RespondedBy.HasValue).Select(w => getUser(w.RespondedBy)).ToList();
            var responseWorkflows = workflows.Select(w => w.ToWorkflowModel(groups, workflows.Last().Step, respondents, w == currentStep)).ToList();

            var model = request.ToModel(getUser, await _locationsService.GetTopLocation(), submissions.Where(s => !s.IsLogicBranch).ToList(), responseWorkflows,
                _stringResourceService.GetResource(), isStaff && currentStep != null && await _usersService.CheckStaffInDistributionGroup(currentStep.GroupId),
                groups.FirstOrDefault(g => g.GroupId == request.DistributionGroupIdAssignedTo)?.Name, true, groupId => groups.FirstOrDefault(g => g.GroupId == groupId));
            if (!isStaff)
            {
                // Staff notes stay with the staff.
                var responses = model.Responses.ToList();
                responses.ForEach(r => r.StaffNote = null);
                model.Responses = responses;
                responseWorkflows.ForEach(w => w.StaffNote = null);
            }
            return model;
        }

        public async Task<Guid?> CreateRequest(CreateRequestModel request, Guid? userId, Guid? locationId)
        {
            var resource = _stringResourceService.GetResource();
            var subcategory = await _categoryRepository.GetCategoryDetais(request.SelectedSubCategory, false);
            if (subcategory?.ParentId == null)
            {
                throw new BadRequestException(resource.GetLocalizedString("Model is not valid"));
            }

            if (userId.HasValue && await CheckExceedQuota(subcategory.CategoryId, userId.Value))
            {
                throw new ConflictException(resource.GetLocalizedString("Request quota exceeded"));
            }

            // A logic-branch field is asked only when the option that opens it is chosen.
            var answers = (request.Fields ?? new List<RequestFieldModel>()).Where(f => !string.IsNullOrWhiteSpace(f.FieldValue))
                .DistinctBy(f => f.AdditionalFieldId).ToDictionary(f => f.AdditionalFieldId, f => f.FieldValue);
            if (subcategory.AdditionalFields.Any(f => f.IsMandatory && !answers.ContainsKey(f.Id)
                && (f.ParentOptionId == null || answers.Values.Any(a => a.Contains(f.ParentOptionId.Value.ToString(), StringComparison.OrdinalIgnoreCase)))))
            {
                throw new BadRequestException(resource.GetLocalizedString("A mandatory field has no answer"));
            }

            var now = DateTime.Now;
            var newStatusId = StatusIdDict[RequestStatus.New];
            var entity = new Request
            {
                FriendlyId = await _requestsRepository.GetMaxFriendlyIdAsync() + 1,
                Body = request.Content,
                LocationId = locationId,
                CreatedDate = now,
                CreatedBy = userId,
                CreatedByName = userId.HasValue ? (await _usersService.GetUserAsync(userId.Value))?.DisplayName : null,
                CategoryId = subcategory.CategoryId,
                IsAnonymous = request.IsAnonymous,
                IsConfidential = subcategory.IsConfidential || request.IsResponseConfidential,
                CurrentStatusId = newStatusId,
                StatusHistory = new List<StatusChange> { new StatusChange { StatusId = newStatusId, CreatedDate = now, CreatedBy = userId } },
                Submissions = subcategory.AdditionalFields.Where(f => answers.ContainsKey(f.Id))
                    .Select(f => new AdditionalFieldSubmission { AdditionalFieldId = f.Id, Answer = answers[f.Id] }).ToList(),
                RequestAttachments = (request.RequestAttachments ?? new List<RequestAttachmentModel>())
                    .Select(a => new RequestAttachment { FileId = a.FileId, FileName = a.FileName, Extension = a.Extension }).ToList(),
                WorkflowResponses = subcategory.RequestWorkflows.Select(w => new WorkflowResponse
                {
                    GroupId = w.GroupId, Step = w.Step, CreatedDate = now, CreatedBy = userId ?? Guid.Empty, Status = WorkflowStatus.None
                }).ToList()
            };
            await _requestsRepository.Create(entity);
            await _requestsRepository.UnitOfWork.SaveEntitiesAsync();
            await NotifyRequestInmateAsync(entity, subcategory.Name, Trigger.Create, false);
            return entity.RequestId;
        }

        public async Task<CategorizedPagingModel> GetRequestsStaff(Guid categoryId, Guid userId, int page = 1, int items = 10, string search = "")
        {
            var category = await _categoryRepository.GetCategoryWithRequest(categoryId);
            if (category?.ParentCategory == null) return null;

            // Bodies are stored encrypted, so the search runs here.
            var requests = (await _requestsRepository.GetRequests(categoryId).ToListAsync())
                .Where(r => string.IsNullOrWhiteSpace(search) || r.FriendlyId.ToString().Contains(search) || (r.Body ?? string.Empty).Contains(search, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(r => r.CreatedDate).ToList();
            requests.ForEach(r => r.Category = category);
            return requests.Skip((page - 1) * items).Take(items).Select(r => r.ToModel()).ToCategorisedPagingModel(category, page, items, requests.Count);
        }

        public async Task<InmateRequestsPagingModel> GetRequestsInmate(Guid userId, Guid locationId, ERequestFilter? filter, string search = "", int page = 1, int items = 10, InmateRequestsColumns sort = InmateRequestsColumns.SubmissionDate, SortDirection direction = SortDirection.Ascending, bool showClosedRequests = false)
        {
            // Without a filter the closed requests are shown only when asked for.
            var statusIds = filter.HasValue ? GetStatusId(filter.Value) : null;
            var updatedIds = await _notificationService.GetEntityIdsByUserAndModule(userId);
            var requests = (await _requestsRepository.GetInmateRequestQueryModels(userId))
                .Where(r => statusIds?.Contains(r.CurrentStatusId) ?? (showClosedRequests || !r.IsClosed))
                .Where(r => string.IsNullOrWhiteSpace(search) || r.FriendlyId.ToString().Contains(search) || r.CategoryName.Contains(search, StringComparison.OrdinalIgnoreCase))
                .ToRequestModels(updatedIds.Contains).Sort(sort, direction).ToList();
            return requests.Skip((page - 1) * items).Take(items)
                .ToInmateRequestsPagingModel(page, items, requests.Count, await CheckExceedQuota(null, userId));
        }

        public async Task<PagingModel<RequestModel>> GetRequestsStaff(List<Guid> staffLocIds, List<Guid> locationIds, Guid userId, bool hasConfidentialPermission = false, int page = 1, int items = 10, string search = "", ERequestFilter filter = ERequestFilter.AllActive, StaffRequestsColumns sort = StaffRequestsColumns.SubmissionDate, SortDirection direction = SortDirection.Ascending, bool hasProcessingDeadline = true)
        {
            var resource = _stringResourceService.GetResource();
            // A chosen location takes in the locations under it, where the inmates live.
            var locationFilter = locationIds.Any() ? locationIds.Concat(await _locationsService.GetChildrenIds(locationIds)).Distinct().ToList() : null;
            var statusNames = _statusRepository.GetStatuses().AsEnumerable().ToDictionary(s => s.StatusId, s => resource.GetLocalizedString(s.Name));
            var result = await _requestsRepository.GetRequestQueryModels(await InmateIdsInLocationsAsync(staffLocIds), GetStatusId(filter), search, hasConfidentialPermission,
                page, items, sort, direction, hasProcessingDeadline, null, locationFilter, statusNames, resource.GetLocalizedString("Anonymous"));
            var groupIds = result.Items.Where(r => r.DistributionGroupIdAssignedTo.HasValue).Select(r => r.DistributionGroupIdAssignedTo.Value).Distinct();
            var groupNames = (await _usersService.GetDistGroupsName(groupIds, true)).ToDictionary(g => g.GroupId, g => g.Name);
            return result.Items.ToRequestModels(await _locationsService.GetTopLocation(), resource, groupNames).ToPagingModel(page, items, result.TotalCount);
        }

        public async Task<ResponseModel> GetResponseById(Guid id, bool viewForInmate = false)
        {
            var response = await _responseRepository.GetAsync(id);
            if (response == null) return null;
            var model = response.ToModel(await UsersByIdAsync(new[] { response.CreatedBy }));
            if (viewForInmate) model.StaffNote = null;
            return model;
        }

        public async Task<Guid?> CreateResponse(Guid requestId, CreateResponseModel response, Guid userId, bool hasConfidentialPermission)
        {
            var request = await FindRequestAsync(requestId);
            if (request.IsConfidential && !hasConfidentialPermission)
            {
                throw new ConflictException(_stringResourceService.GetResource().GetLocalizedString("Request is confidential"));
            }

            var entity = RequestMappings.MapResponseFromModel(requestId, response, userId);
            entity.CreatedBy = userId;
            entity.StaffNote = response.StaffNote;
            await _responseRepository.Create(entity);
            request.ModifiedBy = userId;
            request.ModifiedDate = entity.CreatedDate;
            await _requestsRepository.UnitOfWork.SaveEntitiesAsync();
            await NotifyRequestInmateAsync(request, request.Category.Name, Trigger.Response);
            return entity.ResponseId;
        }

        public async Task<PagingModel<ResponseModel>> GetResponses(Guid requestId, Guid userId, bool viewByInmate, int page = 1, int items = 10, string search = "")
        {
            var request = await _requestsRepository.GetRequestAsync(requestId, false);
            if (request == null || (viewByInmate && request.CreatedBy != userId)) return null;

            var responses = (await _responseRepository.GetResponses(requestId).OrderByDescending(r => r.CreatedDate).ToListAsync())
                .Where(r => string.IsNullOrWhiteSpace(search) || (r.ResponseBody ?? string.Empty).Contains(search, StringComparison.OrdinalIgnoreCase)).ToList();
            var getUser = await UsersByIdAsync(responses.Select(r => r.CreatedBy));
            var models = responses.Skip((page - 1) * items).Take(items).Select(r => r.ToModel(getUser)).ToList();
            if (viewByInmate) models.ForEach(m => m.StaffNote = null);
            return models.ToPagingModel(page, items, responses.Count);
        }

        public IEnumerable<StatusModel> GetStatuses(Guid userId, bool isEdit = false)
        {
            // Editing offers only what staff set by hand: cancelling is the inmate's, approving and rejecting the workflow's.
            var setElsewhere = isEdit ? new[] { StatusIdDict[RequestStatus.Cancelled], StatusIdDict[RequestStatus.Approved], StatusIdDict[RequestStatus.Rejected] } : new Guid[0];
            return _statusRepository.GetStatuses().Where(s => !setElsewhere.Contains(s.StatusId)).AsEnumerable().Select(s => s.ToModel()).ToList();
        }

        public async Task<StatusHistoryPagingModel> GetStatusChanges(Guid requestId, int page = 1, int items = 10, string search = "", StatusChangeColumns sort = StatusChangeColumns.Date, SortDirection direction = SortDirection.Descending)
        {
            var changes = await _statusChangeRepository.GetStatusChanges(requestId).ToListAsync();
            var models = changes.ToStatusChangedModels(await UsersByIdAsync(changes.Select(c => c.CreatedBy)))
                .Where(c => string.IsNullOrWhiteSpace(search) || new[] { c.StatusName, c.StatusComment, c.CreatedBy.DisplayName }.Any(t => t?.Contains(search, StringComparison.OrdinalIgnoreCase) == true))
                .Sort(sort, direction).ToList();
            return models.Skip((page - 1) * items).Take(items).ToStatusPagingModel(page, items, models.Count, sort, direction);
        }

        public async Task<Guid?> CreateStatusChange(Guid id, StatusChangeModel statsuChange, Guid userId)
        {
            var request = await FindRequestAsync(id);
            if (_statusRepository.Get(statsuChange.StatusId) == null) return null;

            var change = statsuChange.MapStatusChangeFromModel(userId);
            await AddRequestStatusChangeAsync(request, change, userId);
            await _requestsRepository.UnitOfWork.SaveEntitiesAsync();
            await NotifyRequestInmateAsync(request, request.Category.Name, StatusTriggers.TryGetValue(change.StatusId, out var trigger) ? trigger : null);
            return change.StatusChangeId;
        }

        public async Task<bool> AssignRequest(Guid id, AssignTypeEnum assignType, Guid assignToId, Guid userId, string assignNote = null)
        {
            var resource = _stringResourceService.GetResource();
            var request = await FindRequestAsync(id);
            var startsProgress = false;
            if (assignType == AssignTypeEnum.DistributionGroup)
            {
                if (!(await _usersService.GetDistGroupsName(new[] { assignToId })).Any())
                {
                    throw new NotFoundException(resource.GetLocalizedString("Distribution group not found"));
                }
                // A request handed to a team waits there for one of its members.
                request.DistributionGroupIdAssignedTo = assignToId;
                request.AssignedTo = null;
                request.AssignedToName = null;
                request.AssignedDateTime = null;
            }
            else
            {
                var staff = await _usersService.GetUserAsync(assignToId);
                if (staff?.UserType != UserType.Staff)
                {
                    throw new NotFoundException(resource.GetLocalizedString("User not found"));
                }
                request.AssignedTo = assignToId;
                request.AssignedToName = staff.DisplayName;
                request.AssignedDateTime = DateTime.Now;
                // A new request is in progress once someone has it (UpdateRequestsAssignToStaff turns this back).
                startsProgress = request.CurrentStatusId == StatusIdDict[RequestStatus.New];
                if (startsProgress)
                {
                    await AddRequestStatusChangeAsync(request, new StatusChangeModel { StatusId = StatusIdDict[RequestStatus.InProgress] }.MapStatusChangeFromModel(userId), userId);
                }
            }

            await _activityLogRepository.AddActivityLogAsync(new ActivityLog
            {
                RequestId = id, CreatedDate = DateTime.Now, CreatedBy = userId, Action = ActivitiesAsEnum.Assign, AssignedToId = assignToId, AssignedToType = assignType, AssignNote = assignNote
            });
            request.ModifiedBy = userId;
            request.ModifiedDate = DateTime.Now;
            await _requestsRepository.UnitOfWork.SaveEntitiesAsync();
            if (startsProgress) await NotifyRequestInmateAsync(request, request.Category.Name, Trigger.InProgress);
            return true;
        }

        public Task<bool> UpdateAnonymityAsync(Guid id, bool isAnonymous, Guid userId) => UpdateRequestFlagAsync(id, userId, r => r.IsAnonymous = isAnonymous);

        /// <summary>
        /// Takes the request from its staff member, back to New as UpdateRequestsAssignToStaff does, or else from its team;
        /// false when it has neither.
        /// </summary>
        public async Task<bool> UnassignRequest(Guid requestId, Guid userId)
        {
            var request = await FindRequestAsync(requestId);
            var log = new ActivityLog { RequestId = requestId, CreatedDate = DateTime.Now, CreatedBy = userId, Action = ActivitiesAsEnum.UnAssign };
            if (request.AssignedTo.HasValue)
            {
                log.AssignedToId = request.AssignedTo;
                log.AssignedToType = AssignTypeEnum.User;
                request.AssignedTo = null;
                request.AssignedToName = null;
                request.AssignedDateTime = null;
                if (request.CurrentStatusId == StatusIdDict[RequestStatus.InProgress])
                {
                    await AddRequestStatusChangeAsync(request, new StatusChangeModel { StatusId = StatusIdDict[RequestStatus.New] }.MapStatusChangeFromModel(userId), userId);
                }
            }
            else if (request.DistributionGroupIdAssignedTo.HasValue)
            {
                log.AssignedToId = request.DistributionGroupIdAssignedTo;
                log.AssignedToType = AssignTypeEnum.DistributionGroup;
                request.DistributionGroupIdAssignedTo = null;
            }
            else
            {
                return false;
            }

            await _activityLogRepository.AddActivityLogAsync(log);
            request.ModifiedBy = userId;
            request.ModifiedDate = log.CreatedDate;
            return await _requestsRepository.UnitOfWork.SaveEntitiesAsync();
        }

        public Task<bool> UpdateConfidential(Guid id, bool isConfidential, Guid userId) => UpdateRequestFlagAsync(id, userId, r => r.IsConfidential = isConfidential);

        private async Task<bool> UpdateRequestFlagAsync(Guid id, Guid userId, Action<Request> change)
        {
            var request = await FindRequestAsync(id);
            change(request);
            request.ModifiedBy = userId;
            request.ModifiedDate = DateTime.Now;
            return await _requestsRepository.UnitOfWork.SaveEntitiesAsync();
        }

        /// <summary>
        /// The tracked request with everything the details show; a deleted one counts as not found.
        /// </summary>
        private async Task<Request> FindRequestAsync(Guid id)
        {
            var request = await _requestsRepository.GetAsync(id);
            if (request == null || request.IsDeleted)
            {
                throw new NotFoundException(_stringResourceService.GetResource().GetLocalizedString("Request not found"));
            }
            return request;
        }

        private async Task AddRequestStatusChangeAsync(Request request, StatusChange change, Guid userId)
        {
            change.RequestId = request.RequestId;
            change.CreatedBy = userId;
            await _statusChangeRepository.Create(change);
            request.CurrentStatusId = change.StatusId;
            request.ModifiedBy = userId;
            request.ModifiedDate = change.CreatedDate;
        }

        /// <summary>
        /// Sends the inmate who made the request the trigger's system message and marks the request as updated for them.
        /// </summary>
        private async Task NotifyRequestInmateAsync(Request request, string categoryName, Trigger? trigger, bool markUpdated = true)
        {
            if (request.CreatedBy is not Guid inmateId) return;
            if (trigger.HasValue)
            {
                await _messageService.SendSystemMessage(trigger.Value, new List<Guid> { inmateId }, new SystemMessageInformation
                {
                    DisplayName = request.CreatedByName, CategoryName = categoryName, FriendlyId = request.FriendlyId.ToString(), RequestId = request.RequestId
                });
            }
            if (markUpdated) await _notificationService.SetQueuedNotificationAsync(inmateId, request.RequestId, DateTime.Now);
        }

        private async Task<List<Guid>> InmateIdsInLocationsAsync(List<Guid> staffLocIds) =>
            (await _usersService.GetAllUsersWithChildLocationsAsync(UserType.Inmate, staffLocIds, new List<Guid>())).Select(u => u.UserId).ToList();

        /// <summary>
        /// A lookup of the users with the given ids; an id the users service does not know gives a user without a name.
        /// </summary>
        private async Task<Func<Guid?, UserModel>> UsersByIdAsync(IEnumerable<Guid?> ids)
        {
            var wanted = ids.Where(i => i.HasValue).Select(i => i.Value).Distinct().ToList();
            var users = wanted.Any() ? (await _usersService.GetUsersAsync(wanted)).ToDictionary(u => u.UserId) : new Dictionary<Guid, UserModel>();
            return id => id is Guid g ? users.GetValueOrDefault(g) ?? new UserModel { UserId = g, DisplayName = string.Empty } : null;
        }
    }
}

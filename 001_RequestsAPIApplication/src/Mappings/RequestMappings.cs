/*
 * Converts between stored entities, query projections and API models for requests, categories,
 * additional fields, responses, workflow steps, status changes and access times, all as static
 * extension methods. Mappers that need names get them through caller-supplied lookup delegates
 * (getUser, getDistGroup, checkHasUpdated) instead of loading data. Those delegates run when the
 * mapping, or a lazy projection built on it, is enumerated. Deadline fields for request models
 * come from one private helper, CalculateProcessingDeadline, shared by the entity and query-model
 * mappers. Many mappers read navigation properties such as Category, ParentCategory, Status and
 * Children without null checks, so callers must load them first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Requests.API.Application.Extensions;
using Requests.API.Application.Models;
using Requests.API.Application.Models.EntityLinkWithNewsModels;
using Requests.API.Application.Models.Enums;
using Requests.API.Application.Models.Users;
using Requests.Infrastructure.Entities;
using Requests.Infrastructure.Models;
using Requests.Infrastructure.Models.Enums;
using Requests.Infrastructure.Queries;

namespace Requests.API.Application.Mappings
{
    /// <summary>
    /// The class has no fields and keeps no state between calls. The only clock it reads is
    /// DateTime.Now: for stamping new entities, for expiry status and for open-request deadlines.
    /// Results therefore depend on the server's local time.
    /// </summary>
    public static class RequestMappings
    {
        /// <summary>
        /// Builds a page for one category. ResultCount is taken from category.Requests rather than
        /// from requestModels, so that collection must be loaded. ParentCategory must be loaded
        /// too, because its Name is read directly.
        /// </summary>
        public static CategorizedPagingModel ToCategorisedPagingModel(this IEnumerable<RequestModel> requestModels, Category category, int page, int items, int totalCount)
        {
            // TotalPages rounds up. Example: totalCount 25 with items 10 gives 2.5, so 3 pages,
            // and totalCount 0 gives 0 pages. items must be positive for the division to yield a
            // usable page count.
            return new CategorizedPagingModel()
            {
                Results = requestModels.ToList(),
                PageSize = items,
                ResultCount = category.Requests.Count,
                CurrentPage = page,
                TotalCount = totalCount,
                TotalPages = (int)Math.Ceiling((double)totalCount / items),
                CategoryId = category.CategoryId,
                Category = category.Name,
                ParentId = category.ParentId,
                Parent = category.ParentCategory.Name
            };
        }

        /// <summary>
        /// Uses the same paging arithmetic as the category page, but ResultCount counts the given
        /// models. IsExceededQuota is passed through unchanged and defaults to false.
        /// </summary>
        public static InmateRequestsPagingModel ToInmateRequestsPagingModel(this IEnumerable<RequestModel> models, int page, int items, int totalCount, bool isExceededQuota = false)
        {
            // models is enumerated twice, once by ToList and once by Count. A lazy projection
            // passed in therefore runs its selectors, and any lookup delegates inside them, twice.
            return new InmateRequestsPagingModel()
            {
                Results = models.ToList(),
                PageSize = items,
                ResultCount = models.Count(),
                CurrentPage = page,
                TotalCount = totalCount,
                TotalPages = (int)Math.Ceiling((double)totalCount / items),
                IsExceededQuota = isExceededQuota
            };
        }

        /// <summary>
        /// Turns one activity-log entry into a staff assignment note, resolving names through the
        /// caller's lookups. getUser must be non-null because the creator lookup calls it directly.
        /// getDistGroup may be null, which is what ToRequestModels passes.
        /// </summary>
        public static StaffAssignNotesModel ToStaffNotesModel(this ActivityLog staffAssignNotes, Func<Guid?, UserModel> getUser, Func<Guid?, GroupDto> getDistGroup)
        {
            // A creator that the lookup does not find gives an empty name.
            var createdByDisplayName = getUser(staffAssignNotes.CreatedBy)?.DisplayName ?? string.Empty;
            var assignToDisplayName = string.Empty;

            // The assignee name comes from the group lookup for Team and the user lookup for
            // Individual. It stays empty when there is no type or no matching lookup delegate.
            if(staffAssignNotes.AssignedToType.HasValue)
            {
                if(staffAssignNotes.AssignedToType == AssignTypeEnum.DistributionGroup && getDistGroup != null)
                {
                    var group = getDistGroup(staffAssignNotes.AssignedToId);
                    assignToDisplayName = group?.Name ?? string.Empty;
                }

                if (staffAssignNotes.AssignedToType == AssignTypeEnum.User && getUser != null)
                {
                    var staffUser = getUser(staffAssignNotes.AssignedToId);
                    assignToDisplayName = staffUser?.DisplayName ?? string.Empty;
                }
            }

            // A null AssignNote becomes an empty string. The assignee id and type are copied
            // unchanged, so AssignTo can be set while AssignToDisplayName is empty because no
            // lookup matched.
            return new StaffAssignNotesModel
            {
                Id = staffAssignNotes.Id,
                AssignTo = staffAssignNotes.AssignedToId,
                AssignToType = staffAssignNotes.AssignedToType,
                CreatedBy = staffAssignNotes.CreatedBy,
                CreatedByDisplayName = createdByDisplayName,
                CreatedDate = staffAssignNotes.CreatedDate,
                Note = staffAssignNotes.AssignNote ?? string.Empty,
                RequestId = staffAssignNotes.RequestId,
                AssignToDisplayName = assignToDisplayName
            };
        }

        /// <summary>
        /// Full detail mapping of a request entity. The caller supplies resolved submissions,
        /// workflow steps and the root location, plus getUser for every user reference and an
        /// optional getDistGroup for Team assignees in staff notes. Category,
        /// Category.ParentCategory and CurrentStatus are read without checks for the deadline and
        /// category fields, so they must be loaded. resource is used only to localise the
        /// deactivated-anonymous display name.
        /// </summary>
        public static RequestModel ToModel(this Request request, Func<Guid?, UserModel> getUser, LocationModel rootLocation, List<SubmissionModel> submissions,
            List<ResponseWorkflowModel> responseWorkflows, JObject resource, bool isBelongToCurrentGroup = false,
                                           string assignGroupName = "",
                                           bool canEdit = true,
                                           Func<Guid?, GroupDto> getDistGroup = null)
        {
            // createdByUser is used only for the display-name substitution below. The CreatedBy
            // property of the result calls getUser again.
            var createdByUser = getUser(request.CreatedBy);
            // Only activities with a non-empty AssignNote become staff notes, sorted newest first.
            // When Activities is null, StaffAssignNotes is null rather than an empty list.
            var staffNotes = request.Activities?.Where(x => !string.IsNullOrEmpty(x.AssignNote)).Select(x => ToStaffNotesModel(x, getUser, getDistGroup)).OrderByDescending(x => x.CreatedDate).ToList();

            // The name is trimmed before an exact, case-sensitive comparison, so surrounding
            // spaces still match but any other spelling or casing does not. The same English text
            // is then passed to resource.GetLocalizedString to get the replacement.
            if(createdByUser != null && createdByUser.DisplayName.Trim() == "Anonymous (Deactivated)")
            {
                createdByUser.DisplayName = resource.GetLocalizedString("Anonymous (Deactivated)");
            }

            var isClosed = request.CurrentStatus.IsClosed;
            var processingDeadline = request.Category.ProcessingDeadline;
            // The deadline length comes from the category. When the current status is closed,
            // ModifiedDate serves as the close time; see CalculateProcessingDeadline for how the
            // three values are derived.
            var (processingTime, processingTimeRemain, processingDeadlineStatus) = CalculateProcessingDeadline(request.CreatedDate, request.ModifiedDate, isClosed, processingDeadline);

            // Picks the most recent activity, by CreatedDate, that assigned the request to a
            // distribution group; its AssignedToId becomes LastDistGroupAssignedTo. Null
            // Activities gives null, and no matching activity gives the default value of the id
            // type.
            var lastDistGroup = request.Activities?.Where(x => x.AssignedToType == AssignTypeEnum.DistributionGroup)
                .OrderByDescending(x => x.CreatedDate)
                .Select(x => x.AssignedToId).FirstOrDefault();

            // Anonymous requests always show the fixed name Anonymous, whatever CreatedBy holds;
            // other user fields are null when their id is null. ModifiedDate falls back to
            // CreatedDate. With no current status, StatusId is an empty Guid and Status an empty
            // string. HasWorkflow is true only for a non-null, non-empty WorkflowResponses.
            // Responses are projected lazily with the getUser overload, and null attachments
            // become an empty list. IsAssignedToNull tracks the group assignment and
            // IsAssignedToPersonNull tracks the person.
            return new RequestModel
            {
                RequestId = request.RequestId,
                FriendlyId = request.FriendlyId,
                Body = request.Body,
                CategoryId = request.CategoryId,
                CreatedBy = !request.IsAnonymous ? (request.CreatedBy == null ? null : getUser(request.CreatedBy)) : new UserModel{ DisplayName = "Anonymous" },
                CreatedDate = request.CreatedDate,
                LocationName = rootLocation?.Name ?? string.Empty,
                ModifiedBy = request.ModifiedBy == null ? null : getUser(request.ModifiedBy),
                ModifiedDate = request.ModifiedDate ?? request.CreatedDate,
                IsAnonymous = request.IsAnonymous,
                IsConfidential = request.IsConfidential,
                AssignedTo = request.AssignedTo == null ? null : getUser(request.AssignedTo),
                AssignedToGroupName = string.IsNullOrEmpty(assignGroupName) ? string.Empty: assignGroupName,
                StatusId = request.CurrentStatus == null ? new Guid() : request.CurrentStatus.StatusId,
                Status = request.CurrentStatus != null ? request.CurrentStatus.Name : string.Empty,
                Category = request.Category.Name,
                IsCloneCategory = request.Category.IsDeleted,
                HasWorkflow = request.WorkflowResponses != null && request.WorkflowResponses.Any(),
                ParentCategoryId = request.Category.ParentId,
                ParentCategory = request.Category.ParentCategory.Name,
                Submissions = submissions,
                Responses = request.Responses?.Select(x => ToModel(x, getUser)),
                ResponseWorkflows = responseWorkflows,
                IsBelongToCurrentGroup = isBelongToCurrentGroup,
                HasProcessingDeadline = processingDeadline.HasValue,
                ProcessingDeadline = processingDeadline,
                ProcessingTime = processingTime,
                ProcessingTimeRemain = processingTimeRemain,
                ProcessingDeadlineStatus = processingDeadlineStatus,
                IsClosed = isClosed,
                CanEdit = canEdit,
                IsAssignedToNull = request.DistributionGroupIdAssignedTo == null,
                IsAssignedToPersonNull = request.AssignedTo == null,
                IsWorkflowBroken = request.IsWorkflowBroken,
                StaffAssignNotes = staffNotes,
                RequestAttachments = request?.RequestAttachments != null ? request.RequestAttachments.Select(a => new RequestAttachmentModel
                {
                    FileId = a.FileId,
                    FileName = a.FileName,
                    Extension = a.Extension,
                }).ToList() : new List<RequestAttachmentModel>(),
                LocationId = request?.LocationId,
                DistGroupIdAssignedTo = request.DistributionGroupIdAssignedTo,
                LastDistGroupAssignedTo = lastDistGroup
            };
        }

        /// <summary>
        /// Maps a query projection with user lookups. Unlike the entity overload, AssignedTo is
        /// null whenever a distribution group is set, even if a person id is also present.
        /// rootLocation must be non-null because its Name is read directly.
        /// </summary>
        public static RequestModel ToModel(this RequestQueryModel request, Func<Guid?, UserModel> getUser, LocationModel rootLocation)
        {
            // The current status is the entry with the latest CreatedDate. An empty Statuses list
            // gives an empty Guid and an empty name below, but Statuses itself must not be null.
            var status = request.Statuses.OrderByDescending(x => x.CreatedDate).FirstOrDefault();
            // Responses use the query-response overload, which receives this request's id
            // explicitly.
            return new RequestModel
            {
                RequestId = request.RequestId,
                FriendlyId = request.FriendlyId,
                Body = request.Body,
                CategoryId = request.CategoryId,
                CreatedBy = !request.IsAnonymous ? (request.CreatedBy == null ? null : getUser(request.CreatedBy)) : new UserModel { DisplayName = "Anonymous" },
                CreatedDate = request.CreatedDate,
                LocationName = rootLocation.Name,
                ModifiedBy = request.ModifiedBy == null ? null : getUser(request.ModifiedBy),
                ModifiedDate = request.ModifiedDate ?? request.CreatedDate,
                IsAnonymous = request.IsAnonymous,
                AssignedTo = request.AssignedTo == null || request.DistributionGroupIdAssignedTo != null? null : getUser(request.AssignedTo),
                StatusId = status?.StatusId ?? new Guid(),
                Status = status != null ? status.Name : string.Empty,
                Category = request.CategoryName,
                ParentCategoryId = request.ParentCategoryId,
                ParentCategory = request.ParentCategoryName,
                Responses = request.Responses?.Select(x => ToModel(x, getUser, request.RequestId))
            };
        }

        /// <summary>
        /// Turns one stored answer into a display submission. The encoding of answer depends on the
        /// field type: an option id for SingleSelect, a JSON array of option ids for MultiSelect,
        /// and plain text for anything else. additionalFieldOptions is the pool searched for option
        /// texts.
        /// </summary>
        public static SubmissionModel ToSubmissionModel(this AdditionalField additionalFields, string answer, List<AdditionalFieldOption> additionalFieldOptions)
        {
            var submission = new SubmissionModel
            {
                AdditionalId = additionalFields.Id,
                AdditionalFieldType = additionalFields.FieldType,
                IsLogicBranch = additionalFields.ParentOptionId != null,
                FieldName = additionalFields.Name
            };

            // A field is a logic branch when it hangs under a parent option. ParentOption must
            // then be loaded, because its AdditionalFieldId is read directly.
            if (submission.IsLogicBranch)
            {
                submission.ParentAdditionalFieldId = additionalFields.ParentOption.AdditionalFieldId;
            }

            switch (additionalFields.FieldType)
            {
                case FieldType.SingleSelect:
                    var additionalOptionId = new Guid();
                    // The parse result is not checked. Whatever Guid ends up in additionalOptionId
                    // is matched against the option ids, and no match gives an empty answer.
                    Guid.TryParse(answer, out additionalOptionId);
                    submission.Answer = additionalFieldOptions.FirstOrDefault(x => additionalOptionId == x.Id)?.OptionText ?? string.Empty;
                    break;
                case FieldType.MultiSelect:
                    try
                    {
                        // Example: an answer listing id1 and id3, with options id1 Red, id2 Blue
                        // and id3 Green, gives "Red, Green". Texts follow the order of
                        // additionalFieldOptions, not the order in the answer, and ids with no
                        // matching option are dropped.
                        var additionalOptionIds = JsonConvert.DeserializeObject<List<Guid>>(answer);
                        var answers = additionalFieldOptions.Where(x => additionalOptionIds.Contains(x.Id)).Select(a => a.OptionText);
                        // string.Join enumerates the lazy Where here, inside the try. Failures
                        // during matching therefore also land in the catch, not only malformed
                        // JSON; one example is a JSON null, which leaves additionalOptionIds null.
                        submission.Answer = string.Join(", ", answers);
                    }
                    catch (Exception)
                    {
                        // Any failure yields an empty answer instead of propagating, so one
                        // corrupt stored value does not stop the rest of the submission list from
                        // mapping.
                        submission.Answer = string.Empty;
                    }
                    break;
                default:
                    // Text and all other field types pass the stored string through unchanged,
                    // including null.
                    submission.Answer = answer;
                    break;
            }

            return submission;
        }

        /// <summary>
        /// Lightweight list mapping with no lookups. User, location, response and deadline fields
        /// stay unset, and the status comes straight from the projection's StatusId and StatusName.
        /// </summary>
        public static RequestModel ToModel(this RequestQueryModel request)
        {
            return new RequestModel
            {
                RequestId = request.RequestId,
                FriendlyId = request.FriendlyId,
                Body = request.Body,
                CategoryId = request.CategoryId,
                CreatedDate = request.CreatedDate,
                ModifiedDate = request.ModifiedDate ?? request.CreatedDate,
                IsAnonymous = request.IsAnonymous,
                StatusId = request.StatusId,
                Status = request.StatusName,
                Category = request.CategoryName,
                ParentCategoryId = request.ParentCategoryId,
                ParentCategory = request.ParentCategoryName
            };
        }

        /// <summary>
        /// Maps one workflow step for display. Group and responder names are found by id in the
        /// supplied lists; a null list or no match gives an empty string, while the ids themselves
        /// are kept. MaxStep and IsCurrentStep are copied as given, so the caller decides which
        /// step is current.
        /// </summary>
        public static ResponseWorkflowModel ToWorkflowModel(this WorkflowResponse workflow, List<GroupDto> groups, int maxStepResponse, List<UserModel> users, bool isCurrentStep = false)
        {
            return new ResponseWorkflowModel
            {
                ResponseWorkflowId = workflow.Id,
                Step = workflow.Step,
                GroupId = workflow.GroupId,
                GroupName = groups?.FirstOrDefault(g => g.GroupId == workflow.GroupId)?.Name ?? string.Empty,
                StaffNote = workflow.StaffNote,
                Status = workflow.Status,
                RespondedBy = workflow.RespondedBy,
                RespondedDate = workflow.RespondedAt,
                MaxStep = maxStepResponse,
                RespondedDisplayName = users?.FirstOrDefault(u => u.UserId == workflow.RespondedBy)?.DisplayName ?? string.Empty,
                IsCurrentStep = isCurrentStep
            };
        }

        /// <summary>
        /// Minimal model for an inmate's own request list. IsAnonymous is always false here, and
        /// checkHasUpdated runs once for each request mapped, every time the projection is
        /// enumerated.
        /// </summary>
        public static RequestModel ToModel(this InmateRequestQueryModel request, Func<Guid, bool> checkHasUpdated)
        {
            return new RequestModel
            {
                RequestId = request.RequestId,
                FriendlyId = request.FriendlyId,
                CreatedDate = request.CreatedDate,
                IsAnonymous = false,
                StatusId = request.CurrentStatusId,
                Status = request.StatusName,
                Category = request.CategoryName,
                HasUpdated = checkHasUpdated(request.RequestId)
            };
        }

        /// <summary>
        /// Maps a query projection that already carries display names, so no user lookups are
        /// needed. CreatedBy and AssignedTo hold only a DisplayName, and ModifiedBy holds only a
        /// UserId. The group name comes from groupNamesMap; it is null when no group is assigned,
        /// the map is null, or the id is absent. The assigned person's id and name are also copied
        /// into the workflow fields. Deadline fields use the projection's own IsClosed and
        /// ProcessingDeadline.
        /// </summary>
        public static RequestModel ToModel(this RequestQueryModel request, LocationModel rootLocation, JObject resource, Dictionary<Guid, string> groupNamesMap = null)
        {
            var (processingTime, processingTimeRemain, processingDeadlineStatus) = CalculateProcessingDeadline(request.CreatedDate, request.ModifiedDate, request.IsClosed, request.ProcessingDeadline);

            return new RequestModel
            {
                RequestId = request.RequestId,
                FriendlyId = request.FriendlyId,
                Body = request.Body,
                CategoryId = request.CategoryId,
                CreatedBy = !request.IsAnonymous ? (request.CreatedBy == null ? null : new UserModel { DisplayName = request.CreatedByName }) : new UserModel { DisplayName = "Anonymous" },
                CreatedDate = request.CreatedDate,
                LocationName = rootLocation.Name,
                ModifiedBy = request.ModifiedBy == null ? null : new UserModel { UserId = request.ModifiedBy.Value },
                ModifiedDate = request.ModifiedDate ?? request.CreatedDate,
                IsAnonymous = request.IsAnonymous,
                IsConfidential = request.IsConfidential,
                AssignedTo = request.AssignedTo == null ? null : new UserModel { DisplayName = request.AssignedToName },
                AssignedToGroupName = request.DistributionGroupIdAssignedTo.HasValue ? groupNamesMap?.GetValueOrDefault(request.DistributionGroupIdAssignedTo.Value) : null,
                IsAssignedToNull = request.DistributionGroupIdAssignedTo == null,
                IsAssignedToPersonNull = request.AssignedTo == null,
                WorkflowAssignedTo = request.AssignedTo,
                WorkflowAssignedToName = request.AssignedToName,
                HasWorkflow = request.HasWorkflow,
                StatusId = request.StatusId,
                Status = request.StatusName,
                Category = request.CategoryName,
                ParentCategoryId = request.ParentCategoryId,
                ParentCategory = request.ParentCategoryName,
                ProcessingDeadline = request.ProcessingDeadline,
                ProcessingTime = processingTime,
                ProcessingTimeRemain = processingTimeRemain,
                ProcessingDeadlineStatus = processingDeadlineStatus,
                IsClosed = request.IsClosed
            };
        }

        /// <summary>
        /// Bare mapping of a request entity, without users or location. The status comes from the
        /// newest StatusHistory entry rather than from CurrentStatus. First throws when the history
        /// is empty, and each entry's Status must be loaded. ModifiedDate is copied without the
        /// CreatedDate fallback used elsewhere. Responses use the overload that leaves CreatedBy
        /// unset.
        /// </summary>
        public static RequestModel ToModel(this Request request)
        {
            var lastStatus = request.StatusHistory.OrderByDescending(x => x.CreatedDate).First();
            return new RequestModel
            {
                RequestId = request.RequestId,
                FriendlyId = request.FriendlyId,
                Body = request.Body,
                CategoryId = request.CategoryId,
                CreatedDate = request.CreatedDate,
                ModifiedDate = request.ModifiedDate,
                IsAnonymous = request.IsAnonymous,
                IsConfidential = request.IsConfidential,
                StatusId = lastStatus.StatusId,
                Status = lastStatus.Status.Name,
                Category = request.Category.Name,
                ParentCategoryId = request.Category.ParentId,
                ParentCategory = request.Category.ParentCategory.Name,
                Responses = request.Responses?.Select(x => ToModel(x))
            };
        }

        /// <summary>
        /// Lazy projection through the detail mapper with empty submissions and workflows, no
        /// current-group flag, no group name, editing allowed and no group lookup. Team assignees
        /// in staff notes therefore get empty names.
        /// </summary>
        public static IEnumerable<RequestModel> ToRequestModels(this IEnumerable<Request> requests, Func<Guid?, UserModel> getUser, LocationModel rootLocation, JObject resource)
        {
            return requests.Select(x => ToModel(x, getUser, rootLocation, new List<SubmissionModel>(), new List<ResponseWorkflowModel>(), resource, false, "", true, null));
        }

        /// <summary>
        /// Lazy projection: getUser runs only when the result is enumerated, and again on each
        /// further enumeration.
        /// </summary>
        public static IEnumerable<RequestModel> ToRequestModels(this IEnumerable<RequestQueryModel> requests, Func<Guid?, UserModel> getUser, LocationModel rootLocation)
        {
            return requests.Select(x => ToModel(x, getUser, rootLocation));
        }

        /// <summary>
        /// Lazy projection through the lookup-free query mapper.
        /// </summary>
        public static IEnumerable<RequestModel> ToRequestModels(this IEnumerable<RequestQueryModel> requests)
        {
            return requests.Select(x => ToModel(x));
        }

        /// <summary>
        /// Lazy projection: checkHasUpdated runs once per request while the result is enumerated.
        /// </summary>
        public static IEnumerable<RequestModel> ToRequestModels(this IEnumerable<InmateRequestQueryModel> requests, Func<Guid, bool> checkHasUpdated)
        {
            return requests.Select(x => ToModel(x, checkHasUpdated));
        }

        /// <summary>
        /// Lazy projection through the query mapper that carries names; groupNamesMap may be null.
        /// </summary>
        public static IEnumerable<RequestModel> ToRequestModels(this IEnumerable<RequestQueryModel> requests, LocationModel rootLocation, JObject resource, Dictionary<Guid, string> groupNamesMap = null)
        {
            return requests.Select(x => ToModel(x, rootLocation, resource, groupNamesMap));
        }

        /// <summary>
        /// Page of categories under one parent, carrying the parent's id, name and anonymity flag.
        /// model and parent must both be non-null, because Count and the parent's fields are read
        /// directly.
        /// </summary>
        public static CategoryPagingModel ToPagingModel(this IEnumerable<Category> model, Category parent, int page, int items, int totalCount)
        {
            return new CategoryPagingModel
            {
                Results = model != null ? model.Select(x => ToModel(x)).ToList() : null,
                PageSize = items,
                ResultCount = model.Count(),
                CurrentPage = page,
                TotalCount = totalCount,
                TotalPages = (int)Math.Ceiling((double)totalCount / items),
                ParentId = parent.CategoryId,
                Parent = parent.Name,
                IsAnonymous = parent.IsAnonymous
            };
        }

        /// <summary>
        /// Works like the parent-aware ToPagingModel, and adds the parent's confidentiality and
        /// quota settings. HasCategoryQuota is true only when both Quota and Frequency are set, so
        /// a quota without a frequency counts as none.
        /// </summary>
        public static SubcategoryPagingModel ToSubcategoryPagingModel(this IEnumerable<Category> model, Category parent, int page, int items, int totalCount)
        {
            return new SubcategoryPagingModel
            {
                Results = model != null ? model.Select(x => ToModel(x)).ToList() : null,
                PageSize = items,
                ResultCount = model.Count(),
                CurrentPage = page,
                TotalCount = totalCount,
                TotalPages = (int)Math.Ceiling((double)totalCount / items),
                ParentId = parent.CategoryId,
                Parent = parent.Name,
                IsAnonymous = parent.IsAnonymous,
                IsConfidential = parent.IsConfidential,
                HasCategoryQuota = parent.Quota.HasValue && parent.Frequency.HasValue,
                Quota = parent.Quota,
                Frequency = parent.Frequency
            };
        }

        /// <summary>
        /// Top-level page of categories with no parent details. It follows the same paging rules as
        /// the parent-aware overload.
        /// </summary>
        public static CategoryPagingModel ToPagingModel(this IEnumerable<Category> model, int page, int items, int totalCount)
        {
            return new CategoryPagingModel
            {
                Results = model != null ? model.Select(x => ToModel(x)).ToList() : null,
                PageSize = items,
                ResultCount = model.Count(),
                CurrentPage = page,
                TotalCount = totalCount,
                TotalPages = (int)Math.Ceiling((double)totalCount / items)
            };
        }
        /// <summary>
        /// NoOfSubcategories counts Children, so that collection must be loaded. ModifiedDate falls
        /// back to CreatedDate, and HasQuota needs both Quota and Frequency to be set.
        /// </summary>
        public static CategoryModel ToModel(this Category category)
        {
            return new CategoryModel
            {
                CategoryId = category.CategoryId,
                FriendlyId = category.FriendlyId,
                Name = category.Name,
                ModifiedDate = category.ModifiedDate ?? category.CreatedDate,
                CreatedBy = category.CreatedBy,
                CreatedDate = category.CreatedDate,
                ParentId = category.ParentId,
                IsAnonymous = category.IsAnonymous,
                IsConfidential = category.IsConfidential,
                NoOfSubcategories = category.Children.Count(),
                ExpiryDate = category.ExpiryDate,
                IsDeleted = category.IsDeleted,
                Quota = category.Quota,
                Frequency = category.Frequency,
                HasQuota = category.Quota.HasValue && category.Frequency.HasValue
            };
        }
        /// <summary>
        /// Edit view of a subcategory. Status is Expired when ExpiryDate is at or before the local
        /// now; a null ExpiryDate compares false and reads as Active. Only top-level additional
        /// fields are listed, since branch fields are reached through their options. ParentId.Value
        /// throws for a category with no parent, and AdditionalFields and RequestWorkflows must be
        /// non-null.
        /// </summary>
        public static SubcategoryDetailsModel ToDetailsModel(this Category category, List<string> groupStrings, List<GroupDto> groups, List<string> locationStrings, List<string> userStrings, string createdBy) 
        {
            return new SubcategoryDetailsModel
            {
                Id = category.CategoryId,
                GroupIds = category.Groups?.Select(x => x.GroupId).ToList(),
                GroupStrings = groupStrings,
                LocationIds = category.Locations?.Select(x => x.LocationId).ToList(),
                LocationStrings = locationStrings,
                UserIds = category.Individuals?.Select(x => x.UserId).ToList(),
                UserStrings = userStrings,
                Name = category.Name,
                Quota = category.Quota,
                Frequency = category.Frequency,
                ExpiryDate = category.ExpiryDate,
                Status = category.ExpiryDate <= DateTime.Now ? SubcategoryStatus.Expired : SubcategoryStatus.Active,
                CreatedOn = category.CreatedDate,
                CreatedBy = createdBy,
                AdditionalFields = category.AdditionalFields.Where(f => f.ParentOptionId == null).ToModels(),
                ParentId = category.ParentId.Value,
                IsSelectedAllInmate = category.IsSelectedAllInmate,
                EnableAttachment = category.EnableAttachment,
                ProcessingDeadline = category.ProcessingDeadline,
                HelpfulInformation = category.HelpfulInformation,
                CategoryWorkflows = category.RequestWorkflows.Select(x => ToCategoryWorkflow(x, groups)).ToList()
            };
        }

        /// <summary>
        /// Flat snapshot of a category for audit records, returned as an anonymous object, so it
        /// can only be read through serialization or reflection. Related collections are reduced to
        /// ids, option texts and group-step pairs, each null when its source is null. Status uses
        /// the same expiry rule as ToDetailsModel and reflects the moment the snapshot is taken.
        /// </summary>
        public static object ToDetailSubCategoryForAuditModel(this Category category)
        {
            return new
            {
                category.CategoryId,
                category.OriginalCategoryId,
                category.RootOriginalCategoryId,
                category.FriendlyId,
                category.Name,
                category.CreatedDate,
                category.CreatedBy,
                category.ModifiedBy,
                category.ModifiedDate,
                category.IsDeleted,
                category.IsAnonymous,
                category.IsConfidential,
                category.ParentId,
                category.DeletedBy,
                category.DeletedDate,
                category.ExpiryDate,
                category.IsSelectedAllInmate,
                category.Quota,
                category.Frequency,
                category.EnableAttachment,
                category.ProcessingDeadline,
                category.HelpfulInformation,
                ParentCategoryId = category.ParentCategory?.CategoryId,
                AdditionalFields = category.AdditionalFields?.Select(x => new
                {
                    x.Name,
                    x.FieldType,
                    x.IsMandatory,
                    x.FieldCharacterLimit,
                    x.ParentOptionId,
                    Options = x.AdditionalFieldsOptions?.Select(y => new
                    {
                        y.OptionText,
                        y.HasLogicBranch
                    })
                }),
                Status = category.ExpiryDate <= DateTime.Now ? SubcategoryStatus.Expired : SubcategoryStatus.Active,
                Locations = category.Locations?.Select(x => x.LocationId).ToList(),
                Groups = category.Groups?.Select(x => x.GroupId).ToList(),
                Users = category.Individuals?.Select(x => x.UserId).ToList(),
                CategoryWorkflows = category.RequestWorkflows?.Select(x => new {
                    Group = x.GroupId,
                    Step = x.Step
                }).ToList()
            };
        }

        /// <summary>
        /// A group id not found in groups becomes Guid.Empty with an empty name, so the stored id
        /// does not reach the model. groups must be non-null, and it is searched twice, once for
        /// each property.
        /// </summary>
        public static CategoryWorkflow ToCategoryWorkflow(this RequestWorkflow workflow, List<GroupDto> groups)
        {
            return new CategoryWorkflow
            {
                Step = workflow.Step,
                WorkflowId = workflow.Id,
                GroupId = groups.FirstOrDefault(g => g.GroupId == workflow.GroupId)?.GroupId ?? Guid.Empty,
                GroupName = groups.FirstOrDefault(g => g.GroupId == workflow.GroupId)?.Name ?? string.Empty
            };
        }

        /// <summary>
        /// Eager list of categories for inmates. A category with no ParentId always gets
        /// EnableAttachment false, whatever its stored flag.
        /// </summary>
        public static IEnumerable<InmateCategoryModel> ToModels(this List<Category> categories)
        {
            var inmateCategories = new List<InmateCategoryModel>();
            foreach (var category in categories)
            {
                inmateCategories.Add(new InmateCategoryModel
                {
                    CategoryId = category.CategoryId,
                    FriendlyId = category.FriendlyId,
                    Name = category.Name,
                    ParentId = category.ParentId,
                    IsAnonymous = category.IsAnonymous,
                    EnableAttachment = category.ParentId != null ? category.EnableAttachment : false,
                    HelpfulInformation = category.HelpfulInformation,
                    ExpiryDate = category.ExpiryDate
                });
            }

            return inmateCategories;
        }

        /// <summary>
        /// Maps each field together with its options. Options go through ToModel, which nests the
        /// child field of a logic-branch option via ToLogicBranchModel. A null options collection
        /// stays null.
        /// </summary>
        public static List<AdditionalFieldModel> ToModels(this IEnumerable<AdditionalField> additionalFields)
        {
            var models = new List<AdditionalFieldModel>();

            foreach (var additionalField in additionalFields)
            {
                var model = new AdditionalFieldModel
                {
                    Id = additionalField.Id,
                    Name = additionalField.Name,
                    FieldType = (int)additionalField.FieldType,
                    IsMandatory = additionalField.IsMandatory,
                    FieldCharacterLimit = additionalField.FieldCharacterLimit,
                    AdditionalFieldOptionModels = additionalField.AdditionalFieldsOptions?.Select(x => x.ToModel()).ToList()
                };

                models.Add(model);
            }

            return models;
        }

        /// <summary>
        /// ChildAdditionalField must be loaded whenever HasLogicBranch is true, because it is
        /// dereferenced without a check.
        /// </summary>
        public static AdditionalFieldOptionModel ToModel(this AdditionalFieldOption additionalFieldOption)
        {
            return new AdditionalFieldOptionModel
            {
                Id = additionalFieldOption.Id,
                OptionText = additionalFieldOption.OptionText,
                HasLogicBranch = additionalFieldOption.HasLogicBranch,
                LogicBranchField = additionalFieldOption.HasLogicBranch ? additionalFieldOption.ChildAdditionalField.ToLogicBranchModel() : null
            };
        }

        /// <summary>
        /// Options of a branch field carry only Id and OptionText. No further LogicBranchField is
        /// built, so the output is at most one branch level deep.
        /// </summary>
        public static AdditionalFieldModel ToLogicBranchModel(this AdditionalField childAdditionalField)
        {
            return new AdditionalFieldModel
            {
                Id = childAdditionalField.Id,
                Name = childAdditionalField.Name,
                FieldType = (int)childAdditionalField.FieldType,
                IsMandatory = childAdditionalField.IsMandatory,
                FieldCharacterLimit = childAdditionalField.FieldCharacterLimit,
                AdditionalFieldOptionModels = childAdditionalField.AdditionalFieldsOptions?.Select(x =>
                    new AdditionalFieldOptionModel
                    {
                        Id = x.Id,
                        OptionText = x.OptionText
                    }).ToList()
            };
        }

        /// <summary>
        /// Builds a new, unsaved category from input. CreatedDate is the local now and IsDeleted is
        /// false. Attachments are forced off for top-level categories. No id or FriendlyId is set
        /// here.
        /// </summary>
        public static Category MapCategoryFromModel(this CategoryInputModel model, Guid userId)
        {
            var category = new Category
            {
                Name = model.Name,
                CreatedDate = DateTime.Now,
                CreatedBy = userId,
                IsDeleted = false,
                IsSelectedAllInmate = model.IsSelectedAllInmate,
                ParentId = model.ParentId,
                IsAnonymous = model.IsAnonymous,
                IsConfidential = model.IsConfidential,
                EnableAttachment = model.ParentId == null ? false : model.EnableAttachment,
                ExpiryDate = model.ExpiryDate,
                Quota = model.Quota,
                Frequency = model.Frequency,
                ProcessingDeadline = model.ProcessingDeadline,
                HelpfulInformation = model.HelpfulInformation
            };

            // The relation collections start empty rather than null, so callers can add locations,
            // groups, users and fields straight away.
            category.Locations = new List<CategoryInLocation>();
            category.Groups = new List<CategoryInGroup>();
            category.Individuals = new List<UserCategory>();
            category.AdditionalFields = new List<AdditionalField>();

            return category;
        }

        /// <summary>
        /// Get processing days amout remain
        /// </summary>
        public static int? GetProcessingTimeRemain(this Request request)
        {
            if (!request.Category.ProcessingDeadline.HasValue)
            {
                return null;
            }

            // The absolute value drops the sign, so days before and after the deadline read the
            // same. Example: a request created on the 1st with a 3-day deadline is due on the 4th;
            // on the 2nd this gives 2, and on the 6th it also gives 2.
            return Math.Abs((request.CreatedDate.AddDays(request.Category.ProcessingDeadline.Value).Date - DateTime.Now.Date).Days);
        }

        public static int? GetProcessingTimeRemain(this RequestQueryModel requestQueryModel)
        {
            return CalculateProcessingTimeRemain(requestQueryModel.CreatedDate, requestQueryModel?.ProcessingDeadline);
        }

        /// <summary>
        /// Same calculation as the entity overload, on raw values. Only the date parts count, so
        /// the time of creation does not shift the result.
        /// </summary>
        private static int? CalculateProcessingTimeRemain(DateTime createdDate, int? processingDeadline)
        {
            if (!processingDeadline.HasValue)
            {
                return null;
            }

            return Math.Abs((createdDate.AddDays(processingDeadline.Value).Date - DateTime.Now.Date).Days);
        }

        /// <summary>
        /// Computes the three deadline values shared by the request mappers. Without a deadline
        /// they stay null, null and None. A closed request with a ModifiedDate gets an elapsed-day
        /// count and no remaining days. Any other request gets remaining days and a status measured
        /// against the local now.
        /// </summary>
        private static (int? ProcessingTime, int? ProcessingTimeRemain, EProcessingDeadlineStatus)
            CalculateProcessingDeadline(DateTime createdDate, DateTime? modifiedDate, bool isClosed, int? processingDeadline)
        {
            int? processingTime = null;
            int? processingTimeRemain = null;
            var processingDeadlineStatus = EProcessingDeadlineStatus.None;
            if (processingDeadline.HasValue)
            {
                if (isClosed && modifiedDate.HasValue)
                {
                    var daysDiff = (modifiedDate.Value.Date - createdDate.Date).Days;
                    // Partly used days count as whole days: a close later in the day than the
                    // creation time adds one. Example: created on the 1st at 10:00 and closed on
                    // the 3rd at 09:00 gives 2. Closed on the 3rd at 11:00 gives 3, which is
                    // OutDeadline with a 2-day deadline.
                    processingTime = modifiedDate.Value.TimeOfDay <= createdDate.TimeOfDay ? daysDiff : daysDiff + 1; 
                    // A closed request is OutDeadline only when its elapsed days are strictly greater
                    // than the deadline. Equal to the deadline still counts as InDeadline.
                    processingDeadlineStatus = processingTime > processingDeadline.Value
                        ? EProcessingDeadlineStatus.OutDeadline
                        : EProcessingDeadlineStatus.InDeadline;
                }
                else
                {
                    // This branch also takes closed requests with no ModifiedDate, which are then
                    // judged like open ones against the current time.
                    processingTimeRemain = CalculateProcessingTimeRemain(createdDate, processingDeadline);
                    // An open request stays InDeadline until midnight after the last allowed day.
                    // Example: created on the 1st with a 3-day deadline, the cutoff is the 5th at
                    // 00:00, so on the 4th it is still InDeadline.
                    processingDeadlineStatus = (createdDate.AddDays(processingDeadline.Value + 1).Date > DateTime.Now)
                        ? EProcessingDeadlineStatus.InDeadline
                        : EProcessingDeadlineStatus.OutDeadline;
                }
            }

            return (processingTime, processingTimeRemain, processingDeadlineStatus);
        }

        /// <summary>
        /// The label reads "Parent - Child", so ParentCategory must be loaded; Groups must be
        /// loaded as well. GroupIds lists the category's own groups, not the parent's.
        /// </summary>
        public static EntityLinkWithNewsModelDto ToEntityWithNewsModel(this Category category)
        {
            return new EntityLinkWithNewsModelDto()
            {
                Id = category.CategoryId,
                Name = category.ParentCategory.Name + " - " + category.Name,
                GroupIds = category.Groups.Select(x => x.GroupId).ToList(),
            };
        }

        /// <summary>
        /// Uses the same "Parent - Child" label; Category carries the parent's id.
        /// </summary>
        public static ArticleEntityDetailsDto ToArticleEntityModel(this Category category)
        {
            return new ArticleEntityDetailsDto()
            {
                Id = category.CategoryId,
                Name = category.ParentCategory.Name + " - " + category.Name,
                Category = category?.ParentId
            };
        }

        /// <summary>
        /// Builds an unsaved response holding only the request id, the body and a local-time
        /// CreatedDate.
        /// </summary>
        public static Response MapResponseFromModel(Guid requestId, CreateResponseModel model, Guid userId)
        {
            return new Response
            {
                RequestId = requestId,
                ResponseBody = model.ResponseBody,
                CreatedDate = DateTime.Now,
            };
        }
        /// <summary>
        /// Copies the response without CreatedBy or StaffNote. The response page builder below uses
        /// this overload.
        /// </summary>
        public static ResponseModel ToModel(this Response response)
        {
            return new ResponseModel
            {
                ResponseId = response.ResponseId,
                ResponseBody = response.ResponseBody,
                ModifiedDate = response.ModifiedDate,
                ModifiedBy = response.ModifiedBy,
                CreatedDate = response.CreatedDate,
                RequestId = response.RequestId,
            };
        }

        /// <summary>
        /// RequestId comes from the parameter. getUser is called for CreatedBy even when the id is
        /// null, so the lookup decides what a null id yields.
        /// </summary>
        public static ResponseModel ToModel(this RequestResponseQueryModel response, Func<Guid?, UserModel> getUser, Guid requestId)
        {
            return new ResponseModel
            {
                ResponseId = response.ResponseId,
                ResponseBody = response.Body,
                ModifiedDate = response.ModifiedDate,
                ModifiedBy = response.ModifiedBy,
                CreatedBy = getUser(response.CreatedBy),
                CreatedDate = response.CreatedDate,
                RequestId = requestId
            };
        }

        /// <summary>
        /// Full response mapping, including StaffNote; the entity request mapper uses this overload
        /// for its Responses.
        /// </summary>
        public static ResponseModel ToModel(this Response response, Func<Guid?, UserModel> getUser)
        {
            return new ResponseModel
            {
                ResponseId = response.ResponseId,
                ResponseBody = response.ResponseBody,
                ModifiedDate = response.ModifiedDate,
                ModifiedBy = response.ModifiedBy,
                CreatedBy = getUser(response.CreatedBy),
                CreatedDate = response.CreatedDate,
                RequestId = response.RequestId,
                StaffNote = response.StaffNote
            };
        }
        /// <summary>
        /// Response page built with the plain ToModel, so entries carry no creator. model must be
        /// non-null because Count is called on it.
        /// </summary>
        public static PagingModel<ResponseModel> ToPagingModel(this IEnumerable<Response> model, int page, int items, int totalCount)
        {
            return new PagingModel<ResponseModel>
            {
                Results = model != null ? model.Select(x => ToModel(x)).ToList() : null,
                PageSize = items,
                ResultCount = model.Count(),
                CurrentPage = page,
                TotalCount = totalCount,
                TotalPages = (int)Math.Ceiling((double)totalCount / items)
            };
        }

        /// <summary>
        /// Turns a configured workflow step into an unsaved entity stamped with userId and the
        /// local now. Only GroupId and Step are taken; the step's WorkflowId and GroupName are not.
        /// An omitted categoryId leaves the default Guid.
        /// </summary>
        public static RequestWorkflow ToModel(this CategoryWorkflow workflow, Guid userId, Guid categoryId = default)
        {
            var model = new RequestWorkflow
            {
                GroupId = workflow.GroupId,
                Step = workflow.Step,
            };
            model.CreatedBy = userId;
            model.CreatedDate = DateTime.Now;
            model.CategoryId = categoryId;

            return model;
        }

        public static StatusModel ToModel(this Status status)
        {
            return new StatusModel
            {
                StatusId = status.StatusId,
                Name = status.Name,
                IsClosed = status.IsClosed
            };
        }

        /// <summary>
        /// Lazy projection: getUser runs only when the result is enumerated.
        /// </summary>
        public static IEnumerable<StatusChangeModel> ToStatusChangedModels(this IEnumerable<StatusChange> models, Func<Guid?, UserModel> getUser)
        {
            return models.Select(x => ToModel(x, getUser));
        }

        /// <summary>
        /// A null creator becomes a fixed Anonymous user without calling getUser. Status must be
        /// loaded, because StatusName is read from it.
        /// </summary>
        public static StatusChangeModel ToModel(this StatusChange statusChange, Func<Guid?, UserModel> getUser)
        {
            return new StatusChangeModel
            {
                StatusChangeId = statusChange.StatusChangeId,
                StatusId = statusChange.StatusId,
                CreatedBy = statusChange.CreatedBy == null ? new UserModel { DisplayName = "Anonymous" } : getUser(statusChange.CreatedBy),
                RequestId = statusChange.RequestId,
                CreatedDate = statusChange.CreatedDate,
                StatusComment = statusChange.StatusComment,
                StatusName = statusChange.Status.Name
            };
        }

        public static IEnumerable<TimelineModel> ToTimelineModels(this IEnumerable<StatusChange> models, Func<Guid?, UserModel> getUser, JObject resource)
        {
            return models.Select(x => ToTimelineModel(x, getUser, resource));
        }

        /// <summary>
        /// Wraps a status change as a timeline entry dated at the change. CreatedBy on the entry
        /// itself stays unset; the creator is inside the nested StatusChangeModel.
        /// </summary>
        public static TimelineModel ToTimelineModel(this StatusChange statusChange, Func<Guid?, UserModel> getUser, JObject resource)
        {
            return new TimelineModel()
            {
                CreatedDate = statusChange.CreatedDate,
                Action = ActionType.StatusChange,
                StatusChangeModel = statusChange.ToModel(getUser)
            };
        }

        /// <summary>
        /// Timeline entry for a staff note taken from the activity log. getUser is called for
        /// CreatedBy even when the id is null.
        /// </summary>
        public static TimelineModel ToStaffAssignNoteTimelineModel(this ActivityLog activityLog, Func<Guid?, UserModel> getUser)
        {
            return new TimelineModel
            {
                ActivityLogId = activityLog.Id,
                CreatedBy = getUser(activityLog.CreatedBy),
                CreatedDate = activityLog.CreatedDate,
                Action = ActionType.StaffNote,
                WorkFlowModel =
                    new WorkFlowModel
                    {
                        StaffNoteBody = activityLog.AssignNote
                    }
            };
        }

        /// <summary>
        /// Only suits workflow steps that have been responded to. RespondedBy and RespondedAt are
        /// read with Value, which throws InvalidOperationException when either is null.
        /// </summary>
        public static TimelineModel ToStaffNoteTimelineModel(this WorkflowResponse worklowResponse, Func<Guid?, UserModel> getUser)
        {
            return new TimelineModel
            {
                CreatedBy = getUser(worklowResponse.RespondedBy.Value),
                CreatedDate = worklowResponse.RespondedAt.Value,
                Action = ActionType.StaffNote,
                WorkFlowModel =
                    new WorkFlowModel
                    {
                        StaffNoteBody = worklowResponse.StaffNote,
                        Step = worklowResponse.Step
                    }
            };
        }

        /// <summary>
        /// Builds an unsaved status change stamped with the local now. The request and the creator
        /// are not set here.
        /// </summary>
        public static StatusChange MapStatusChangeFromModel(this StatusChangeModel model, Guid userId)
        {
            return new StatusChange
            {
                StatusId = model.StatusId,
                CreatedDate = DateTime.Now,
                StatusComment = model.StatusComment
            };
        }

        /// <summary>
        /// Status history page that also returns the sort column and direction it was given.
        /// </summary>
        public static StatusHistoryPagingModel ToStatusPagingModel(this IEnumerable<StatusChangeModel> models, int page, int items, int totalCount, StatusChangeColumns sort, SortDirection direction)
        {
            return new StatusHistoryPagingModel
            {
                Results = models.ToList(),
                PageSize = items,
                ResultCount = models.Count(),
                CurrentPage = page,
                TotalCount = totalCount,
                TotalPages = (int)Math.Ceiling((double)totalCount / items),
                Direction = direction,
                Sort = sort
            };
        }
        /// <summary>
        /// Generic page for any model type, using the same ceiling rule for TotalPages. Like the
        /// inmate page, it enumerates models twice.
        /// </summary>
        public static PagingModel<T> ToPagingModel<T>(this IEnumerable<T> models, int page, int items, int totalCount) where T : class
        {
            return new PagingModel<T>
            {
                Results = models.ToList(),
                PageSize = items,
                ResultCount = models.Count(),
                CurrentPage = page,
                TotalCount = totalCount,
                TotalPages = (int)Math.Ceiling((double)totalCount / items)
            };
        }
        /// <summary>
        /// Name is upper-cased using the current culture. AccessTime must be loaded, because its
        /// Name is read directly.
        /// </summary>
        public static AccessTimeModel ToModel(this AccessTimeLocation accessTimeLoc)
        {
            return new AccessTimeModel
            {
                AccessTimeId = accessTimeLoc.AccessTimeId,
                LocationId = accessTimeLoc.LocationId,
                OpenSubmissionTime = accessTimeLoc.OpenSubmissionTime,
                CloseSubmissionTime = accessTimeLoc.CloseSubmissionTime,
                IsClosedAllDay = accessTimeLoc.IsClosedAllDay,
                Name = accessTimeLoc.AccessTime.Name.ToUpper()
            };
        }
        /// <summary>
        /// Lazy projection of each location access time through the single-item overload.
        /// </summary>
        public static IEnumerable<AccessTimeModel> ToModel(this IEnumerable<AccessTimeLocation> accessTimes)
        {
            return accessTimes.Select(accessTimeLoc => ToModel(accessTimeLoc));
        }
    }
}

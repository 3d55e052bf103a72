/*
 * Declares the contract for handling requests. It covers reading, creating, cancelling and
 * deleting requests, and managing categories, subcategories and their workflows. It also covers
 * responses, status changes, assignment, timelines and per-user default locations. Most members
 * are asynchronous and take the acting user's id, and many listing methods share paging defaults
 * of page 1, 10 items and an empty search. Access is shaped by arguments passed on each call, such
 * as staff location id lists, a confidential-permission flag and view-as-inmate flags. Only
 * GetUnexpiredSubcategories and GetStatuses are synchronous.
 */
using Requests.API.Application.Models;
using Requests.API.Application.Models.Commands;
using Requests.Infrastructure.Entities;
using Requests.Infrastructure.Models.Enums;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static Requests.API.Application.Models.RequestFilter;
using EntityLinkWithNewsModels = Requests.API.Application.Models.EntityLinkWithNewsModels;

namespace Requests.API.Application.Abstractions
{
    public interface IRequestService
    {
        /// <summary>
        /// userRole is a plain string that defaults to "staff", and confidential access defaults to
        /// off, so a caller that omits both gets a staff view without confidential permission.
        /// </summary>
        Task<RequestModel> GetRequestById(Guid id, Guid userId, List<Guid> staffLocIds, string userRole = "staff", bool hasConfidentialPermission = false);
        /// <summary>
        /// Both userId and locationId are nullable, and the result is a nullable id, so callers
        /// must handle a null return.
        /// </summary>
        Task<Guid?> CreateRequest(CreateRequestModel request, Guid? userId, Guid? locationId);
        Task<bool> DeleteRequest(Guid id, Guid userId);
        Task<bool> CancelRequest(Guid id, Guid userId);
        /// <summary>
        /// This category-scoped overload returns a CategorizedPagingModel, while the other
        /// GetRequestsStaff overload filters by location lists instead; a Guid first argument
        /// selects this one.
        /// </summary>
        Task<CategorizedPagingModel> GetRequestsStaff(Guid categoryId, Guid userId, int page = 1, int items = 10, string search = "");
        /// <summary>
        /// filter is nullable here, unlike the staff listing where it defaults to AllActive;
        /// sorting defaults to submission date ascending, and closed requests are left out unless
        /// showClosedRequests is set.
        /// </summary>
        Task<InmateRequestsPagingModel> GetRequestsInmate(Guid userId, Guid locationId, ERequestFilter? filter, string search = "", int page = 1, int items = 10,
             InmateRequestsColumns sort = InmateRequestsColumns.SubmissionDate, SortDirection direction = SortDirection.Ascending, bool showClosedRequests = false);
        /// <summary>
        /// staffLocIds and locationIds are separate lists; the defaults are AllActive, submission
        /// date ascending, no confidential access and hasProcessingDeadline set to true.
        /// </summary>
        Task<PagingModel<RequestModel>> GetRequestsStaff(List<Guid> staffLocIds, List<Guid> locationIds, Guid userId, bool hasConfidentialPermission = false, int page = 1, int items = 10, string search = "",
            ERequestFilter filter = ERequestFilter.AllActive, StaffRequestsColumns sort = StaffRequestsColumns.SubmissionDate, SortDirection direction = SortDirection.Ascending, bool hasProcessingDeadline = true);
        Task<CategoryModel> GetCategoryById(Guid id);
        Task<SubcategoryDetailsModel> GetSubcategoryById(Guid id);
        Task<SubcategoryValidateModel> GetSubcategoryValidate(Guid id);
        /// <summary>
        /// Category creation and subcategory edits both return a nullable id and take the staff
        /// user's location ids.
        /// </summary>
        Task<Guid?> CreateCategory(CategoryInputModel category, Guid userId, List<Guid> staffLocationIds);
        Task<Guid?> EditSubcategory(Guid id, CategoryInputModel model, Guid userId, List<Guid> staffLocationIds);
        Task<bool> EditCategoryWorkflows(Guid categoryId, Guid userId, List<CategoryWorkflow> workflowModels);
        Task<bool> EditCategory(Guid id, CategoryInputModel category, Guid userId);
        Task<bool> DeleteCategory(Guid id, Guid userId);
        Task<bool> DeleteWorkflows(Guid subcategoryId, Guid userId);
        Task<CategoryPagingModel> GetCategories(bool hasConfidentialPermission, bool viewByInmate, Guid userId, int page = 1, int items = 10, string search = "",
            ManageCategoriesColumns sort = ManageCategoriesColumns.CategoryName, SortDirection direction = SortDirection.Ascending);
        Task<IEnumerable<InmateCategoryModel>> InmateGetCategories(bool hasConfidentialPermission, Guid userId, Guid locationId);
        /// <summary>
        /// status uses the Models.Enums SubcategoryStatus and defaults to Active, and sort defaults
        /// to CategoryName rather than the enum's zero value, FriendlyId.
        /// </summary>
        Task<SubcategoryPagingModel> GetSubCategories(Guid categoryId, int page = 1, int items = 10, string search = "",
            Models.Enums.SubcategoryStatus status = Models.Enums.SubcategoryStatus.Active, CategoryColumns sort = CategoryColumns.CategoryName, SortDirection direction = SortDirection.Ascending);
        /// <summary>
        /// Synchronous, and returns infrastructure Category entities rather than a model type.
        /// </summary>
        IEnumerable<Category> GetUnexpiredSubcategories(Guid id);
        /// <summary>
        /// id is optional and defaults to null.
        /// </summary>
        Task<IEnumerable<InmateCategoryModel>> InmateGetAllSubcategories(Guid userId, Guid locationId, Guid? id = null);
        Task<List<AdditionalFieldModel>> GetAdditionalFields(Guid subcategoyId);
        Task<bool> CheckExceedQuota(Guid? categoryId, Guid userId);
        Task<ResponseModel> GetResponseById(Guid id, Guid userId, bool viewForInmate = false);
        Task<Guid?> CreateResponse(Guid requestId, CreateResponseModel response, Guid userId, bool hasConfidentialPermission);
        Task<PagingModel<ResponseModel>> GetResponses(Guid requestId, Guid userId, bool viewByInmate, int page = 1, int items = 10, string search = "");
        /// <summary>
        /// Synchronous; isEdit defaults to false.
        /// </summary>
        IEnumerable<StatusModel> GetStatuses(Guid userId, bool isEdit = false);
        /// <summary>
        /// The only listing here whose default direction is descending, by date.
        /// </summary>
        Task<StatusHistoryPagingModel> GetStatusChanges(Guid requestId, int page = 1, int items = 10, string search = "",
            StatusChangeColumns sort = StatusChangeColumns.Date, SortDirection direction = SortDirection.Descending);
        Task<Guid?> CreateStatusChange(Guid id, StatusChangeModel statsuChange, Guid userId);
        /// <summary>
        /// assignNote is optional and defaults to null.
        /// </summary>
        Task<bool> AssignRequest(Guid id, AssignTypeEnum assignType, Guid assignToId, Guid userId, string assignNote = null);
        Task<bool> UpdateAnonymityAsync(Guid id, bool isAnonymous, Guid userId);
        Task<bool> UnassignRequest(Guid requestId, Guid userId);
        Task<bool> UpdateConfidential(Guid id, bool isConfidential, Guid userId);
        Task<PagingModel<TimelineModel>> GetTimeline(Guid userId, Guid requestId, int page, int items);
        Task<bool> CloseInmateRequests(Guid userId, Guid inmateId);
        /// <summary>
        /// Approval is keyed by request id, while rejection below takes a workflow id and a
        /// response model.
        /// </summary>
        Task<bool> ApproveWorkflowRequest(Guid requestId, Guid userId, StaffResponseWorkflowModel model, bool hasConfidentialPermission);
        Task<bool> RejectWorkflowResponse(Guid workflowId, Guid userId, CreateResponseModel model, bool hasConfidentialPermission);
        Task<bool> IsDistributionGroupInWorkflow(Guid groupId);
        Task<bool> HandleUpdateInmateRequest(Guid staffUserId, RequestLocationModel model);
        Task<List<Request>> UpdateRequestsAssignToStaff(Guid staffId);
        /// <summary>
        /// Both the request and result types come from the EntityLinkWithNewsModels alias declared
        /// among the usings.
        /// </summary>
        Task<PagingModel<EntityLinkWithNewsModels.EntityLinkWithNewsModelDto>> GetEntitiesLinkWithNews(EntityLinkWithNewsModels.Requests.EntityLinkWithNewsRequestDto request);
        Task<EntityLinkWithNewsModels.ArticleEntityDetailsDto> GetArticleEntityDetailsById(Guid id);
        Task<List<EntityLinkWithNewsModels.ArticleEntityDetailsDto>> GetEntitiesDetailsForInmate(List<Guid> subCategoryIds, Guid userId, Guid locationId);
        /// <summary>
        /// Returns a bare Task with no success flag, unlike most other mutating members.
        /// </summary>
        Task DeleteDataOfOffboardedUser(Guid staffUserId, Guid inmateUserId);
        Task<List<Guid>> GetDefaultLocations(Guid userId);
        /// <summary>
        /// Pairs with GetDefaultLocations: this stores the user's list of location ids and the
        /// other reads it back.
        /// </summary>
        Task<bool> SetDefaultLocations( Guid userId, List<Guid> locationIds );
    }
}

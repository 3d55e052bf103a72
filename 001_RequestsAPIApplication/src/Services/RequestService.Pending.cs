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
        public Task<CategoryModel> GetCategoryById(Guid id) => throw new System.NotImplementedException();
        public Task<SubcategoryDetailsModel> GetSubcategoryById(Guid id) => throw new System.NotImplementedException();
        public Task<SubcategoryValidateModel> GetSubcategoryValidate(Guid id) => throw new System.NotImplementedException();
        public Task<Guid?> CreateCategory(CategoryInputModel category, Guid userId, List<Guid> staffLocationIds) => throw new System.NotImplementedException();
        public Task<Guid?> EditSubcategory(Guid id, CategoryInputModel model, Guid userId, List<Guid> staffLocationIds) => throw new System.NotImplementedException();
        public Task<bool> EditCategoryWorkflows(Guid categoryId, Guid userId, List<CategoryWorkflow> workflowModels) => throw new System.NotImplementedException();
        public Task<bool> EditCategory(Guid id, CategoryInputModel category, Guid userId) => throw new System.NotImplementedException();
        public Task<bool> DeleteCategory(Guid id, Guid userId) => throw new System.NotImplementedException();
        public Task<bool> DeleteWorkflows(Guid subcategoryId, Guid userId) => throw new System.NotImplementedException();
        public Task<CategoryPagingModel> GetCategories(bool hasConfidentialPermission, bool viewByInmate, Guid userId, int page = 1, int items = 10, string search = "", ManageCategoriesColumns sort = ManageCategoriesColumns.CategoryName, SortDirection direction = SortDirection.Ascending) => throw new System.NotImplementedException();
        public Task<IEnumerable<InmateCategoryModel>> InmateGetCategories(bool hasConfidentialPermission, Guid userId, Guid locationId) => throw new System.NotImplementedException();
        public Task<SubcategoryPagingModel> GetSubCategories(Guid categoryId, int page = 1, int items = 10, string search = "", Models.Enums.SubcategoryStatus status = Models.Enums.SubcategoryStatus.Active, CategoryColumns sort = CategoryColumns.CategoryName, SortDirection direction = SortDirection.Ascending) => throw new System.NotImplementedException();
        public IEnumerable<Category> GetUnexpiredSubcategories(Guid id) => throw new System.NotImplementedException();
        public Task<IEnumerable<InmateCategoryModel>> InmateGetAllSubcategories(Guid userId, Guid locationId, Guid? id = null) => throw new System.NotImplementedException();
        public Task<List<AdditionalFieldModel>> GetAdditionalFields(Guid subcategoyId) => throw new System.NotImplementedException();
        public Task<bool> CheckExceedQuota(Guid? categoryId, Guid userId) => throw new System.NotImplementedException();
        public Task<PagingModel<TimelineModel>> GetTimeline(Guid userId, Guid requestId, int page, int items) => throw new System.NotImplementedException();
        public Task<bool> CloseInmateRequests(Guid userId, Guid inmateId) => throw new System.NotImplementedException();
        public Task<bool> ApproveWorkflowRequest(Guid requestId, Guid userId, StaffResponseWorkflowModel model, bool hasConfidentialPermission) => throw new System.NotImplementedException();
        public Task<bool> RejectWorkflowResponse(Guid workflowId, Guid userId, CreateResponseModel model, bool hasConfidentialPermission) => throw new System.NotImplementedException();
        public Task<bool> IsDistributionGroupInWorkflow(Guid groupId) => throw new System.NotImplementedException();
        public Task<bool> HandleUpdateInmateRequest(Guid staffUserId, RequestLocationModel model) => throw new System.NotImplementedException();
        public Task<List<Request>> UpdateRequestsAssignToStaff(Guid staffId) => throw new System.NotImplementedException();
        public Task<PagingModel<EntityLinkWithNewsModels.EntityLinkWithNewsModelDto>> GetEntitiesLinkWithNews(EntityLinkWithNewsModels.Requests.EntityLinkWithNewsRequestDto request) => throw new System.NotImplementedException();
        public Task<EntityLinkWithNewsModels.ArticleEntityDetailsDto> GetArticleEntityDetailsById(Guid id) => throw new System.NotImplementedException();
        public Task<List<EntityLinkWithNewsModels.ArticleEntityDetailsDto>> GetEntitiesDetailsForInmate(List<Guid> subCategoryIds, Guid userId, Guid locationId) => throw new System.NotImplementedException();
        public Task DeleteDataOfOffboardedUser(Guid staffUserId, Guid inmateUserId) => throw new System.NotImplementedException();
        public Task<List<Guid>> GetDefaultLocations(Guid userId) => throw new System.NotImplementedException();
        public Task<bool> SetDefaultLocations( Guid userId, List<Guid> locationIds ) => throw new System.NotImplementedException();
    }
}

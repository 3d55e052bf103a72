using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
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
using EntityLinkWithNewsModels = Requests.API.Application.Models.EntityLinkWithNewsModels;

namespace Requests.API.Application.Services
{
    /// <summary>
    /// Categories, subcategories, their workflows, additional fields, quotas and news links.
    /// </summary>
    public partial class RequestService
    {
        public async Task<CategoryModel> GetCategoryById(Guid id)
        {
            var category = await _categoryRepository.GetCategories().FirstOrDefaultAsync(c => c.CategoryId == id);
            return category?.ToModel() ?? throw new NotFoundException(CategoryMessage(id, "not found"));
        }

        public async Task<SubcategoryDetailsModel> GetSubcategoryById(Guid id)
        {
            var category = await _categoryRepository.GetCategoryDetais(id, false) ?? throw new NotFoundException(CategoryMessage(id, "not found"));
            if (category.ParentId == null) throw new ConflictException(CategoryMessage(id, "is not a subcategory"));

            var users = await _usersService.GetUsersAsync(category.Individuals.Select(i => i.UserId).ToList());
            return category.ToDetailsModel(await _usersService.GetGroupNames(category.Groups.Select(g => g.GroupId)),
                await _usersService.GetDistGroupsName(category.RequestWorkflows.Select(w => w.GroupId)),
                await _locationsService.GetLocationStrings(category.Locations.Select(l => l.LocationId).ToList()),
                users.Select(u => u.DisplayName).ToList(), (await _usersService.GetUserAsync(category.CreatedBy))?.DisplayName);
        }

        public async Task<SubcategoryValidateModel> GetSubcategoryValidate(Guid id)
        {
            var category = await _categoryRepository.GetCategoryWithoutRelated(id) ?? throw new NotFoundException(CategoryMessage(id, "not found"));
            return new SubcategoryValidateModel { IsDeleted = category.IsDeleted, IsExpiry = category.ExpiryDate <= DateTime.Now };
        }

        public async Task<Guid?> CreateCategory(CategoryInputModel category, Guid userId, List<Guid> staffLocationIds)
        {
            if (category.ParentId.HasValue) await LiveCategoryOrThrow(category.ParentId.Value);

            var entity = AddCategoryInputRelations(category.MapCategoryFromModel(userId), category);
            entity.RequestWorkflows = category.WorkflowModels?.Select(w => w.ToModel(userId)).ToList();
            var id = await _categoryRepository.Create(entity);
            await _categoryRepository.UnitOfWork.SaveEntitiesAsync();
            return id;
        }

        /// <summary>
        /// A subcategory that has requests is kept, marked deleted, for them; a copy carries the change
        /// and the workflow steps. Returns the id of the subcategory that now holds the change.
        /// </summary>
        public async Task<Guid?> EditSubcategory(Guid id, CategoryInputModel model, Guid userId, List<Guid> staffLocationIds)
        {
            var category = await _categoryRepository.GetCategoryByIdAsync(id) ?? throw new NotFoundException(CategoryMessage(id, "not found"));
            model.ParentId = category.ParentId;
            var edited = category;

            if (category.Requests.Any())
            {
                edited = AddCategoryInputRelations(model.MapCategoryFromModel(userId), model);
                edited.OriginalCategoryId = category.CategoryId;
                edited.RootOriginalCategoryId = category.RootOriginalCategoryId ?? category.CategoryId;
                edited.CreatedBy = category.CreatedBy;
                edited.CreatedDate = category.CreatedDate;
                edited.ModifiedBy = userId;
                edited.ModifiedDate = DateTime.Now;
                edited.RequestWorkflows = category.RequestWorkflows
                    .Select(w => new RequestWorkflow { GroupId = w.GroupId, Step = w.Step, CreatedBy = userId, CreatedDate = DateTime.Now }).ToList();
                category.IsDeleted = true;
                category.DeletedBy = userId;
                category.DeletedDate = DateTime.Now;
                await _categoryRepository.Create(edited);
            }
            else
            {
                _categoryRepository.DeleteCategoryInLocations(category.Locations.ToList());
                _categoryRepository.DeleteCategoryInGroups(category.Groups.ToList());
                _categoryRepository.DeleteCategoryInIndividuals(category.Individuals.ToList());
                _categoryRepository.DeleteAdditionalFields(category.AdditionalFields.ToList());
                ApplyCategoryInput(category, model, userId);
                AddCategoryInputRelations(category, model);
            }

            await _categoryRepository.UnitOfWork.SaveEntitiesAsync();
            _logger.LogInformation("---- User: {UserId} edited subcategory {Id}: {Audit}", userId, id, JsonConvert.SerializeObject(edited.ToDetailSubCategoryForAuditModel()));
            return edited.CategoryId;
        }

        public async Task<bool> EditCategoryWorkflows(Guid categoryId, Guid userId, List<CategoryWorkflow> workflowModels)
        {
            await LiveCategoryOrThrow(categoryId);
            _categoryRepository.DeleteCategoryWorkflows(await _categoryRepository.GetCategoryWorkflows(categoryId).ToListAsync(), userId);
            _categoryRepository.AddCategoryWorkflows(workflowModels.Select(w => w.ToModel(userId, categoryId)));
            return await _categoryRepository.UnitOfWork.SaveEntitiesAsync();
        }

        public async Task<bool> EditCategory(Guid id, CategoryInputModel category, Guid userId)
        {
            ApplyCategoryInput(await LiveCategoryOrThrow(id), category, userId);
            return await _categoryRepository.UnitOfWork.SaveEntitiesAsync();
        }

        /// <summary>
        /// Soft-deletes the category and its subcategories, unless a request under any of them, or
        /// under an earlier version of them, is still open.
        /// </summary>
        public async Task<bool> DeleteCategory(Guid id, Guid userId)
        {
            var ids = CategoryIdsHoldingRequests(await LiveCategoryOrThrow(id));
            if (await _requestsRepository.GetRequestsByCategoryIds(ids).AnyAsync(r => StatusHelper.OpenStatusIds.Contains(r.CurrentStatusId)))
                throw new ConflictException(CategoryMessage(id, "has open requests"));

            foreach (var category in ids.Distinct().Select(x => _categoryRepository.Get(x)).Where(c => !c.IsDeleted))
            {
                category.IsDeleted = true;
                category.DeletedBy = userId;
                category.DeletedDate = DateTime.Now;
            }
            return await _categoryRepository.UnitOfWork.SaveEntitiesAsync();
        }

        public async Task<bool> DeleteWorkflows(Guid subcategoryId, Guid userId)
        {
            await LiveCategoryOrThrow(subcategoryId);
            _categoryRepository.DeleteCategoryWorkflows(await _categoryRepository.GetCategoryWorkflows(subcategoryId).ToListAsync(), userId);
            return await _categoryRepository.UnitOfWork.SaveEntitiesAsync();
        }

        /// <summary>
        /// Top-level categories; viewByInmate keeps those with an unexpired subcategory.
        /// </summary>
        public async Task<CategoryPagingModel> GetCategories(bool hasConfidentialPermission, bool viewByInmate, Guid userId, int page = 1, int items = 10, string search = "",
            ManageCategoriesColumns sort = ManageCategoriesColumns.CategoryName, SortDirection direction = SortDirection.Ascending)
        {
            var term = search?.ToLower() ?? "";
            var categories = (await _categoryRepository.GetCategories()
                    .Where(c => c.ParentId == null && (hasConfidentialPermission || !c.IsConfidential) && c.Name.ToLower().Contains(term)).ToListAsync())
                .Where(c => !viewByInmate || c.Children.Any(s => !(s.ExpiryDate <= DateTime.Now)))
                .Sort(sort, direction).ToList();

            var result = categories.Skip((page - 1) * items).Take(items).ToPagingModel(page, items, categories.Count);
            (result.Sort, result.Direction, result.Search) = (sort, direction, search);
            return result;
        }

        public async Task<IEnumerable<InmateCategoryModel>> InmateGetCategories(bool hasConfidentialPermission, Guid userId, Guid locationId)
        {
            var parentIds = await (await InmateVisibleSubcategories(userId, locationId)).Select(c => c.ParentId).Distinct().ToListAsync();
            return (await _categoryRepository.GetCategories(parentIds).ToListAsync()).ToModels();
        }

        public async Task<SubcategoryPagingModel> GetSubCategories(Guid categoryId, int page = 1, int items = 10, string search = "",
            Models.Enums.SubcategoryStatus status = Models.Enums.SubcategoryStatus.Active, CategoryColumns sort = CategoryColumns.CategoryName, SortDirection direction = SortDirection.Ascending)
        {
            var parent = await _categoryRepository.GetCategories().FirstOrDefaultAsync(c => c.CategoryId == categoryId);
            if (parent == null) return null;

            var term = search?.ToLower() ?? "";
            var now = DateTime.Now;
            var query = _categoryRepository.GetSubcategories(categoryId).Where(c => c.Name.ToLower().Contains(term));
            query = status == Models.Enums.SubcategoryStatus.Expired
                ? query.Where(c => c.ExpiryDate <= now)
                : query.Where(c => c.ExpiryDate == null || c.ExpiryDate > now);

            var result = (await query.Sort(sort, direction).Skip((page - 1) * items).Take(items).ToListAsync())
                .ToSubcategoryPagingModel(parent, page, items, await query.CountAsync());
            (result.Sort, result.Direction, result.Search) = (sort, direction, search);
            return result;
        }

        public IEnumerable<Category> GetUnexpiredSubcategories(Guid id) => _categoryRepository.GetAllUnexpiredSubcategories(id).ToList();

        public async Task<IEnumerable<InmateCategoryModel>> InmateGetAllSubcategories(Guid userId, Guid locationId, Guid? id = null) =>
            (await (await InmateVisibleSubcategories(userId, locationId, id)).ToListAsync()).ToModels();

        public async Task<List<AdditionalFieldModel>> GetAdditionalFields(Guid subcategoyId)
        {
            // Tracked, so that a logic branch's field comes with its own options.
            var subcategory = await _categoryRepository.GetSubcategoryById(subcategoyId, false) ?? throw new NotFoundException(CategoryMessage(subcategoyId, "not found"));
            return subcategory.AdditionalFields.Where(f => f.ParentOptionId == null).ToModels();
        }

        /// <summary>
        /// True once the user's requests in the window reach the quota of the category (with its
        /// earlier versions and subcategories), or, where the category has none, the user's own quota.
        /// </summary>
        public async Task<bool> CheckExceedQuota(Guid? categoryId, Guid userId)
        {
            var category = categoryId.HasValue ? await LiveCategoryOrThrow(categoryId.Value) : null;
            if (category is { Quota: int quota, Frequency: QuotaFrequency frequency })
                return !_categoryRepository.CheckExceedQuota(userId, frequency, quota, CategoryIdsHoldingRequests(category), category.CategoryId);

            var userQuota = await _categoryRepository.GetUserRequestQuotaByUserId(userId);
            return userQuota is { Quota: int userLimit, Frequency: QuotaFrequency userFrequency }
                && !_categoryRepository.CheckExceedQuota(userId, userFrequency, userLimit, new List<Guid>());
        }

        public async Task<bool> IsDistributionGroupInWorkflow(Guid groupId) => await _categoryRepository.CheckDistGroupInCategory(groupId);

        public async Task<PagingModel<EntityLinkWithNewsModels.EntityLinkWithNewsModelDto>> GetEntitiesLinkWithNews(EntityLinkWithNewsModels.Requests.EntityLinkWithNewsRequestDto request)
        {
            // The repository lower-cases the names it matches, so the keyword goes in lower case.
            var entities = (await _categoryRepository.GetSubcategories(request.Keyword?.ToLower())).Select(c => c.ToEntityWithNewsModel()).OrderBy(e => e.Name).ToList();
            var result = entities.Skip((request.Page - 1) * request.Items).Take(request.Items).ToPagingModel(request.Page, request.Items, entities.Count);
            result.Search = request.Keyword;
            return result;
        }

        public async Task<EntityLinkWithNewsModels.ArticleEntityDetailsDto> GetArticleEntityDetailsById(Guid id)
        {
            var category = await _categoryRepository.GetArticleEntityDetails(id) ?? throw new NotFoundException(CategoryMessage(id, "not found"));
            return category.ParentId != null ? category.ToArticleEntityModel() : throw new ConflictException(CategoryMessage(id, "is not a subcategory"));
        }

        public async Task<List<EntityLinkWithNewsModels.ArticleEntityDetailsDto>> GetEntitiesDetailsForInmate(List<Guid> subCategoryIds, Guid userId, Guid locationId) =>
            (await (await InmateVisibleSubcategories(userId, locationId)).Where(c => subCategoryIds.Contains(c.CategoryId)).ToListAsync())
                .Select(c => c.ToArticleEntityModel()).ToList();

        private string CategoryMessage(Guid id, string key)
        {
            var resource = _stringResourceService.GetResource();
            return $"{resource.GetLocalizedString("Category with Id:")} {id} {resource.GetLocalizedString(key)}";
        }

        private async Task<Category> LiveCategoryOrThrow(Guid id) =>
            await _categoryRepository.GetCategoryWithoutRelated(id) is { IsDeleted: false } category ? category : throw new NotFoundException(CategoryMessage(id, "not found"));

        /// <summary>
        /// The ids requests of this category may carry: its subcategories (deleted ones too), its
        /// earlier versions and itself.
        /// </summary>
        private List<Guid> CategoryIdsHoldingRequests(Category category)
        {
            var root = category.RootOriginalCategoryId ?? category.CategoryId;
            return _categoryRepository.GetCategoriesIgnoredFilter(c => c.ParentId == category.CategoryId).Select(c => c.CategoryId).ToList()
                .Concat(_categoryRepository.GetCategoryIdsByRootId(root)).Append(root).Append(category.CategoryId).ToList();
        }

        /// <summary>
        /// Unexpired subcategories open to every inmate, or to the inmate's location (or one above it),
        /// groups or person.
        /// </summary>
        private async Task<IQueryable<Category>> InmateVisibleSubcategories(Guid userId, Guid locationId, Guid? categoryId = null)
        {
            var locationIds = (await _locationsService.GetParentTreeLocation(new List<Guid> { locationId })).Select(l => l.LocationId).ToList();
            var groupIds = await _usersService.GetGroupsByInmateIds(new List<Guid> { userId });
            return _categoryRepository.GetAllUnexpiredSubcategories(categoryId).Include(c => c.ParentCategory)
                .Where(c => c.IsSelectedAllInmate || c.Locations.Any(l => locationIds.Contains(l.LocationId))
                    || c.Groups.Any(g => groupIds.Contains(g.GroupId)) || c.Individuals.Any(i => i.UserId == userId));
        }

        private static void ApplyCategoryInput(Category category, CategoryInputModel model, Guid userId)
        {
            category.Name = model.Name;
            category.IsSelectedAllInmate = model.IsSelectedAllInmate;
            category.IsAnonymous = model.IsAnonymous;
            category.IsConfidential = model.IsConfidential;
            category.EnableAttachment = category.ParentId != null && model.EnableAttachment;
            category.ExpiryDate = model.ExpiryDate;
            category.Quota = model.Quota;
            category.Frequency = model.Frequency;
            category.ProcessingDeadline = model.ProcessingDeadline;
            category.HelpfulInformation = model.HelpfulInformation;
            category.ModifiedBy = userId;
            category.ModifiedDate = DateTime.Now;
        }

        private static Category AddCategoryInputRelations(Category category, CategoryInputModel model)
        {
            foreach (var id in model.LocationIds ?? new List<Guid>()) category.Locations.Add(new CategoryInLocation { LocationId = id });
            foreach (var id in model.GroupIds ?? new List<Guid>()) category.Groups.Add(new CategoryInGroup { GroupId = id });
            foreach (var id in model.UserIds ?? new List<Guid>()) category.Individuals.Add(new UserCategory { UserId = id });
            foreach (var field in ToAdditionalFieldEntities(model.AdditionalFields)) category.AdditionalFields.Add(field);
            return category;
        }

        /// <summary>
        /// The fields and, after each, the logic-branch fields under its options: all of them belong
        /// to the subcategory, a branch field also to its option.
        /// </summary>
        private static List<AdditionalField> ToAdditionalFieldEntities(IEnumerable<AdditionalFieldModel> models) =>
            (models ?? new List<AdditionalFieldModel>()).SelectMany(model =>
            {
                var fields = new List<AdditionalField> { new AdditionalField
                {
                    Name = model.Name, FieldType = (FieldType)model.FieldType, IsMandatory = model.IsMandatory, FieldCharacterLimit = model.FieldCharacterLimit,
                    AdditionalFieldsOptions = new List<AdditionalFieldOption>()
                } };
                foreach (var optionModel in model.AdditionalFieldOptionModels ?? new List<AdditionalFieldOptionModel>())
                {
                    var option = new AdditionalFieldOption { OptionText = optionModel.OptionText, HasLogicBranch = optionModel.HasLogicBranch };
                    if (optionModel.HasLogicBranch)
                    {
                        var branch = ToAdditionalFieldEntities(new[] { optionModel.LogicBranchField });
                        option.ChildAdditionalField = branch[0];
                        fields.AddRange(branch);
                    }
                    fields[0].AdditionalFieldsOptions.Add(option);
                }
                return fields;
            }).ToList();
    }
}

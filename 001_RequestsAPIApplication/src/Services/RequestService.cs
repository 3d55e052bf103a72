/*
 * Manages request categories and their subcategories, with targeting, additional fields, quotas
 * and approval workflows, and handles inmate requests from creation through responses, assignment,
 * status changes, workflow answers, closing and deletion. Each public operation loads tracked
 * entities through the repositories, changes them in memory and commits once with
 * UnitOfWork.SaveEntitiesAsync; system messages and update notifications go out only after that
 * commit. Status changes made after creation go through AddRequestStatusChangeAsync, which records
 * a history row and moves CurrentStatusId together. Shared helpers keep the rules in one place:
 * deleted categories and requests count as not found, inmate visibility comes from one predicate,
 * and user names come from one batched lookup.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Requests.API.Application.Abstractions;
using Requests.API.Application.Exceptions;
using Requests.API.Application.Extensions;
using Requests.API.Application.Mappings;
using Requests.API.Application.Models;
using Requests.API.Application.Models.Users;
using Requests.Infrastructure.Abstractions;
using Requests.Infrastructure.Entities;
using Requests.Infrastructure.Models.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using EntityLinkWithNewsModels = Requests.API.Application.Models.EntityLinkWithNewsModels;
using static Requests.API.Application.Authorization.Constants;
using static Requests.API.Application.Models.RequestFilter;
using static Requests.Infrastructure.Entities.StatusHelper;

namespace Requests.API.Application.Services
{
    /// <summary>
    /// The requests, categories and workflows behind RequestsController and StatusHistoryController.
    /// </summary>
    public class RequestService : IRequestService
    {
        /// <summary>
        /// Several methods add entities through one repository and commit through another's
        /// UnitOfWork. CreateResponse adds a response and AssignRequest adds an activity log, then
        /// both commit through the requests repository. This works only while these repositories
        /// share one unit of work.
        /// </summary>
        private readonly IRequestsRepository _requestsRepository;
        private readonly ICategoryRepository _categoryRepository;
        private readonly IResponseRepository _responseRepository;
        private readonly IStatusRepository _statusRepository;
        private readonly IStatusChangeRepository _statusChangeRepository;
        private readonly IActivityLogRepository _activityLogRepository;
        private readonly IUserDefaultLocationRepository _userDefaultLocationRepository;
        private readonly IUsersService _usersService;
        private readonly ILocationsService _locationsService;
        private readonly IMessageService _messageService;
        private readonly INotificationService _notificationService;
        private readonly IFileStorageService _fileStorageService;
        private readonly IStringResourceService _stringResourceService;
        private readonly ILogger<RequestService> _logger;

        public RequestService(IRequestsRepository requestsRepository, ICategoryRepository categoryRepository, IResponseRepository responseRepository,
            IStatusRepository statusRepository, IStatusChangeRepository statusChangeRepository, IActivityLogRepository activityLogRepository,
            IUserDefaultLocationRepository userDefaultLocationRepository, IUsersService usersService,
            ILocationsService locationsService, IMessageService messageService, INotificationService notificationService,
            IFileStorageService fileStorageService, IStringResourceService stringResourceService, ILogger<RequestService> logger)
        {
            _requestsRepository = requestsRepository;
            _categoryRepository = categoryRepository;
            _responseRepository = responseRepository;
            _statusRepository = statusRepository;
            _statusChangeRepository = statusChangeRepository;
            _activityLogRepository = activityLogRepository;
            _userDefaultLocationRepository = userDefaultLocationRepository;
            _usersService = usersService;
            _locationsService = locationsService;
            _messageService = messageService;
            _notificationService = notificationService;
            _fileStorageService = fileStorageService;
            _stringResourceService = stringResourceService;
            _logger = logger;
        }

        #region Categories

        /// <summary>
        /// Looks the id up in the repository's category query and maps the match. A missing id
        /// throws NotFoundException with the localized category message.
        /// </summary>
        public async Task<CategoryModel> GetCategoryById(Guid id)
        {
            var category = await _categoryRepository.GetCategories().FirstOrDefaultAsync(c => c.CategoryId == id);
            return category?.ToModel() ?? throw new NotFoundException(CategoryMessage(id, "not found"));
        }

        /// <summary>
        /// Accepts only a subcategory: a missing id throws NotFound, and a top-level category,
        /// whose ParentId is null, throws Conflict. The ids stored on the subcategory are then
        /// resolved to readable names through the users and locations services. These are group
        /// names, the distribution groups of the workflow steps, location strings, the display
        /// names of the individually chosen users and the creator's display name.
        /// </summary>
        public async Task<SubcategoryDetailsModel> GetSubcategoryById(Guid id)
        {
            var category = await _categoryRepository.GetCategoryDetais(id, false) ?? throw new NotFoundException(CategoryMessage(id, "not found"));
            if (category.ParentId == null) throw new ConflictException(CategoryMessage(id, "is not a subcategory"));

            var users = await _usersService.GetUsersAsync(category.Individuals.Select(i => i.UserId).ToList());
            // An unknown creator gives a null display name through the null-conditional, not an
            // exception.
            return category.ToDetailsModel(await _usersService.GetGroupNames(category.Groups.Select(g => g.GroupId)),
                await _usersService.GetDistGroupsName(category.RequestWorkflows.Select(w => w.GroupId)),
                await _locationsService.GetLocationStrings(category.Locations.Select(l => l.LocationId).ToList()),
                users.Select(u => u.DisplayName).ToList(), (await _usersService.GetUserAsync(category.CreatedBy))?.DisplayName);
        }

        /// <summary>
        /// Reads the category without its relations and reports its deleted and expired flags. A
        /// missing id throws NotFound.
        /// </summary>
        public async Task<SubcategoryValidateModel> GetSubcategoryValidate(Guid id)
        {
            var category = await _categoryRepository.GetCategoryWithoutRelated(id) ?? throw new NotFoundException(CategoryMessage(id, "not found"));
            // A null ExpiryDate compares false against the current time, so a subcategory with no
            // expiry never counts as expired.
            return new SubcategoryValidateModel { IsDeleted = category.IsDeleted, IsExpiry = category.ExpiryDate <= DateTime.Now };
        }

        /// <summary>
        /// A category that names a parent becomes a subcategory, and that parent must exist and not
        /// be deleted. Without ParentId it is created as a top-level category.
        /// </summary>
        public async Task<Guid?> CreateCategory(CategoryInputModel category, Guid userId, List<Guid> staffLocationIds)
        {
            if (category.ParentId.HasValue) await LiveCategoryOrThrow(category.ParentId.Value);

            // Relations come from the input model's location, group and user id lists and its
            // additional fields, added onto the freshly mapped entity.
            var entity = AddCategoryInputRelations(category.MapCategoryFromModel(userId), category);
            // Null WorkflowModels leaves RequestWorkflows null. Each workflow model is stamped
            // with the creating user.
            entity.RequestWorkflows = category.WorkflowModels?.Select(w => w.ToModel(userId)).ToList();
            var id = await _categoryRepository.Create(entity);
            // Nothing is written until this save, so a failure in Create leaves the database
            // untouched.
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
            // The stored parent overrides whatever the input carries, so an edit can never move a
            // subcategory under another category.
            model.ParentId = category.ParentId;
            var edited = category;

            // Requests keep pointing at the category they were filed under. Once any exist, the
            // edit builds a new row and retires the old one instead of changing it in place.
            if (category.Requests.Any())
            {
                edited = AddCategoryInputRelations(model.MapCategoryFromModel(userId), model);
                edited.OriginalCategoryId = category.CategoryId;
                // Every version points at the first one. For example, A edited to B gives B a root
                // of A. Editing B to C reads B's root, A, so C's root is also A rather than B.
                edited.RootOriginalCategoryId = category.RootOriginalCategoryId ?? category.CategoryId;
                edited.CreatedBy = category.CreatedBy;
                edited.CreatedDate = category.CreatedDate;
                edited.ModifiedBy = userId;
                edited.ModifiedDate = DateTime.Now;
                // Workflow steps are copied from the old version, with their group and step
                // number, stamped with the editing user. The workflows in the input model are not
                // used on this path; EditCategoryWorkflows changes them.
                edited.RequestWorkflows = category.RequestWorkflows
                    .Select(w => new RequestWorkflow { GroupId = w.GroupId, Step = w.Step, CreatedBy = userId, CreatedDate = DateTime.Now }).ToList();
                // The old version is soft-deleted in the same save that creates the new one, so
                // readers never see both live or neither.
                category.IsDeleted = true;
                category.DeletedBy = userId;
                category.DeletedDate = DateTime.Now;
                await _categoryRepository.Create(edited);
            }
            else
            {
                // With no requests the subcategory is edited in place. Its location, group,
                // individual and additional field rows are removed first, because
                // AddCategoryInputRelations only appends and would otherwise duplicate them.
                _categoryRepository.DeleteCategoryInLocations(category.Locations.ToList());
                _categoryRepository.DeleteCategoryInGroups(category.Groups.ToList());
                _categoryRepository.DeleteCategoryInIndividuals(category.Individuals.ToList());
                _categoryRepository.DeleteAdditionalFields(category.AdditionalFields.ToList());
                ApplyCategoryInput(category, model, userId);
                AddCategoryInputRelations(category, model);
            }

            // One save commits either the new version together with the retired old one, or the
            // in-place rewrite.
            await _categoryRepository.UnitOfWork.SaveEntitiesAsync();
            // The audit record describes the entity that now holds the change, which is the new
            // version on the versioning path.
            _logger.LogInformation("---- User: {UserId} edited subcategory {Id}: {Audit}", userId, id, JsonConvert.SerializeObject(edited.ToDetailSubCategoryForAuditModel()));
            // The id is the new version's on the versioning path and the same id otherwise.
            // Callers must use the returned id for later edits.
            return edited.CategoryId;
        }

        /// <summary>
        /// Replaces the category's workflow set: it loads the current workflow rows, hands them to
        /// DeleteCategoryWorkflows with the acting user, then adds the new models stamped with the
        /// user and the category id. Both changes commit in one save.
        /// </summary>
        public async Task<bool> EditCategoryWorkflows(Guid categoryId, Guid userId, List<CategoryWorkflow> workflowModels)
        {
            // Rejects a missing or deleted category before any workflow is touched.
            await LiveCategoryOrThrow(categoryId);
            _categoryRepository.DeleteCategoryWorkflows(await _categoryRepository.GetCategoryWorkflows(categoryId).ToListAsync(), userId);
            _categoryRepository.AddCategoryWorkflows(workflowModels.Select(w => w.ToModel(userId, categoryId)));
            return await _categoryRepository.UnitOfWork.SaveEntitiesAsync();
        }

        /// <summary>
        /// Only the scalar settings in ApplyCategoryInput change. Locations, groups, individuals,
        /// fields and workflows stay as they are.
        /// </summary>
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
            // The id list covers subcategories, earlier versions and the category itself, so a
            // request filed under a retired version still blocks the delete.
            var ids = CategoryIdsHoldingRequests(await LiveCategoryOrThrow(id));
            // Only open requests block the delete. Closed, cancelled or otherwise finished
            // requests under the category do not.
            if (await _requestsRepository.GetRequestsByCategoryIds(ids).AnyAsync(r => StatusHelper.OpenStatusIds.Contains(r.CurrentStatusId)))
                throw new ConflictException(CategoryMessage(id, "has open requests"));

            // The id list can name the same category twice; an unedited category is both its own
            // root and itself, for example. Distinct avoids visiting it twice, and the IsDeleted
            // filter skips retired versions so their original delete stamp is kept.
            foreach (var category in ids.Distinct().Select(x => _categoryRepository.Get(x)).Where(c => !c.IsDeleted))
            {
                category.IsDeleted = true;
                category.DeletedBy = userId;
                category.DeletedDate = DateTime.Now;
            }
            return await _categoryRepository.UnitOfWork.SaveEntitiesAsync();
        }

        /// <summary>
        /// Removes all workflow rows of a live subcategory through the repository, with the acting
        /// user passed along, and commits.
        /// </summary>
        public async Task<bool> DeleteWorkflows(Guid subcategoryId, Guid userId)
        {
            await LiveCategoryOrThrow(subcategoryId);
            _categoryRepository.DeleteCategoryWorkflows(await _categoryRepository.GetCategoryWorkflows(subcategoryId).ToListAsync(), userId);
            return await _categoryRepository.UnitOfWork.SaveEntitiesAsync();
        }

        /// <summary>
        /// Top-level categories.
        /// </summary>
        public async Task<CategoryPagingModel> GetCategories(bool hasConfidentialPermission, bool viewByInmate, Guid userId, int page = 1, int items = 10, string search = "",
            ManageCategoriesColumns sort = ManageCategoriesColumns.CategoryName, SortDirection direction = SortDirection.Ascending)
        {
            // A null search becomes an empty term, and every name contains the empty string, so no
            // search means no name filter.
            var term = search?.ToLower() ?? "";
            // Only top-level categories are listed. Confidential ones appear only with the
            // permission. Both sides are lower-cased, so the name match ignores case. Sorting runs
            // in memory after the query is materialized.
            var categories = (await _categoryRepository.GetCategories()
                    .Where(c => c.ParentId == null && (hasConfidentialPermission || !c.IsConfidential) && c.Name.ToLower().Contains(term)).ToListAsync())
                .Sort(sort, direction).ToList();

            // Paging is in memory over the sorted list. For example, page 3 with 10 items skips 20
            // and takes up to 10, while the total is the full filtered count.
            var result = categories.Skip((page - 1) * items).Take(items).ToPagingModel(page, items, categories.Count);
            (result.Sort, result.Direction, result.Search) = (sort, direction, search);
            return result;
        }

        /// <summary>
        /// A top-level category appears for an inmate only when at least one of its unexpired
        /// subcategories is open to them. Its parent ids are collected once each and the parents
        /// loaded by those ids.
        /// </summary>
        public async Task<IEnumerable<InmateCategoryModel>> InmateGetCategories(bool hasConfidentialPermission, Guid userId, Guid locationId)
        {
            var parentIds = await (await InmateVisibleSubcategories(userId, locationId)).Select(c => c.ParentId).Distinct().ToListAsync();
            return (await _categoryRepository.GetCategories(parentIds).ToListAsync()).ToModels();
        }

        public async Task<SubcategoryPagingModel> GetSubCategories(Guid categoryId, int page = 1, int items = 10, string search = "",
            Models.Enums.SubcategoryStatus status = Models.Enums.SubcategoryStatus.Active, CategoryColumns sort = CategoryColumns.CategoryName, SortDirection direction = SortDirection.Ascending)
        {
            // Returns null, not an exception, when the parent id is unknown.
            var parent = await _categoryRepository.GetCategories().FirstOrDefaultAsync(c => c.CategoryId == categoryId);
            if (parent == null) return null;

            var term = search?.ToLower() ?? "";
            var now = DateTime.Now;
            // The name filter lower-cases both sides, as GetCategories does.
            var query = _categoryRepository.GetSubcategories(categoryId).Where(c => c.Name.ToLower().Contains(term));
            // Expired and active split all subcategories: expired means an expiry at or before
            // now, and active means no expiry or a later one. The same captured "now" is used for
            // both so the boundary is consistent.
            query = status == Models.Enums.SubcategoryStatus.Expired
                ? query.Where(c => c.ExpiryDate <= now)
                : query.Where(c => c.ExpiryDate == null || c.ExpiryDate > now);

            // Sort, skip and take run in the database. The total comes from a second query over
            // the filtered but unpaged query.
            var result = (await query.Sort(sort, direction).Skip((page - 1) * items).Take(items).ToListAsync())
                .ToSubcategoryPagingModel(parent, page, items, await query.CountAsync());
            (result.Sort, result.Direction, result.Search) = (sort, direction, search);
            return result;
        }

        /// <summary>
        /// Materializes the repository's unexpired subcategories for the given id into a list.
        /// </summary>
        public IEnumerable<Category> GetUnexpiredSubcategories(Guid id) => _categoryRepository.GetAllUnexpiredSubcategories(id).ToList();

        /// <summary>
        /// The optional id is passed to the repository query, then only the subcategories open to
        /// the inmate at the location remain.
        /// </summary>
        public async Task<IEnumerable<InmateCategoryModel>> InmateGetAllSubcategories(Guid userId, Guid locationId, Guid? id = null) =>
            (await (await InmateVisibleSubcategories(userId, locationId, id)).ToListAsync()).ToModels();

        public async Task<List<AdditionalFieldModel>> GetAdditionalFields(Guid subcategoyId)
        {
            // Tracked, so that a logic branch's field comes with its own options.
            var subcategory = await _categoryRepository.GetSubcategoryById(subcategoyId, false) ?? throw new NotFoundException(CategoryMessage(subcategoyId, "not found"));
            // Only fields not hanging under an option are returned at the top. Logic-branch fields
            // are reached through the option that opens them.
            return subcategory.AdditionalFields.Where(f => f.ParentOptionId == null).ToModels();
        }

        /// <summary>
        /// True once the user's requests in the window reach the quota of the category (with its
        /// earlier versions and subcategories), or, where the category has none, the user's own quota.
        /// </summary>
        public async Task<bool> CheckExceedQuota(Guid? categoryId, Guid userId)
        {
            // A given category must be live, otherwise NotFound is thrown. With no category id the
            // method falls straight to the user's own quota.
            var category = categoryId.HasValue ? await LiveCategoryOrThrow(categoryId.Value) : null;
            // The pattern matches only when both Quota and Frequency have values. A category with
            // one of them unset falls through to the user's quota.
            if (category is { Quota: int quota, Frequency: QuotaFrequency frequency })
                return !_categoryRepository.CheckExceedQuota(userId, frequency, quota, CategoryIdsHoldingRequests(category), category.CategoryId);

            // The user quota is checked with an empty category list. A user with no quota row, or
            // with a quota or frequency unset, is never over quota.
            var userQuota = await _categoryRepository.GetUserRequestQuotaByUserId(userId);
            return userQuota is { Quota: int userLimit, Frequency: QuotaFrequency userFrequency }
                && !_categoryRepository.CheckExceedQuota(userId, userFrequency, userLimit, new List<Guid>());
        }

        /// <summary>
        /// True when the repository finds the distribution group used by a category.
        /// </summary>
        public async Task<bool> IsDistributionGroupInWorkflow(Guid groupId) => await _categoryRepository.CheckDistGroupInCategory(groupId);

        public async Task<PagingModel<EntityLinkWithNewsModels.EntityLinkWithNewsModelDto>> GetEntitiesLinkWithNews(EntityLinkWithNewsModels.Requests.EntityLinkWithNewsRequestDto request)
        {
            // The repository lower-cases the names it matches, so the keyword goes in lower case.
            var entities = (await _categoryRepository.GetSubcategories(request.Keyword?.ToLower())).Select(c => c.ToEntityWithNewsModel()).OrderBy(e => e.Name).ToList();
            // Paging runs in memory over the name-sorted list, and the total is the full match
            // count.
            var result = entities.Skip((request.Page - 1) * request.Items).Take(request.Items).ToPagingModel(request.Page, request.Items, entities.Count);
            // The keyword is echoed as the caller sent it, not lower-cased.
            result.Search = request.Keyword;
            return result;
        }

        public async Task<EntityLinkWithNewsModels.ArticleEntityDetailsDto> GetArticleEntityDetailsById(Guid id)
        {
            // Accepts only subcategories: a missing id gives NotFound, and a top-level category
            // gives Conflict.
            var category = await _categoryRepository.GetArticleEntityDetails(id) ?? throw new NotFoundException(CategoryMessage(id, "not found"));
            return category.ParentId != null ? category.ToArticleEntityModel() : throw new ConflictException(CategoryMessage(id, "is not a subcategory"));
        }

        /// <summary>
        /// Requested ids that are not open to the inmate, or are expired, are dropped silently. The
        /// result can be shorter than the input and follows query order.
        /// </summary>
        public async Task<List<EntityLinkWithNewsModels.ArticleEntityDetailsDto>> GetEntitiesDetailsForInmate(List<Guid> subCategoryIds, Guid userId, Guid locationId) =>
            (await (await InmateVisibleSubcategories(userId, locationId)).Where(c => subCategoryIds.Contains(c.CategoryId)).ToListAsync())
                .Select(c => c.ToArticleEntityModel()).ToList();

        /// <summary>
        /// Builds the message from two localized pieces with the raw id between them, for example
        /// the localized "Category with Id:", then the id, then the localized "not found".
        /// </summary>
        private string CategoryMessage(Guid id, string key)
        {
            var resource = _stringResourceService.GetResource();
            return $"{resource.GetLocalizedString("Category with Id:")} {id} {resource.GetLocalizedString(key)}";
        }

        /// <summary>
        /// A deleted category is reported the same way as a missing one, so every caller of this
        /// helper refuses to act on retired versions.
        /// </summary>
        private async Task<Category> LiveCategoryOrThrow(Guid id) =>
            await _categoryRepository.GetCategoryWithoutRelated(id) is { IsDeleted: false } category ? category : throw new NotFoundException(CategoryMessage(id, "not found"));

        /// <summary>
        /// The ids requests of this category may carry: its subcategories (deleted ones too), its
        /// earlier versions and itself.
        /// </summary>
        private List<Guid> CategoryIdsHoldingRequests(Category category)
        {
            // A category never edited has no root, so it is its own root. For such a category X
            // the list is X's children, the ids the repository finds for root X, then X twice.
            // Callers must tolerate duplicates.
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
            // The parent category is included so the inmate models can show it. The visibility
            // predicate is awaited first, because it needs the location tree and group lookups.
            return _categoryRepository.GetAllUnexpiredSubcategories(categoryId).Include(c => c.ParentCategory).Where(await OpenToInmate(userId, locationId));
        }

        /// <summary>
        /// Whether a subcategory is open to the inmate: to every inmate, or to the inmate's location (or one
        /// above it), groups or person.
        /// </summary>
        private async Task<Expression<Func<Category, bool>>> OpenToInmate(Guid userId, Guid locationId)
        {
            // Location ids come from the locations service's parent tree of the inmate's location.
            var locationIds = (await _locationsService.GetParentTreeLocation(new List<Guid> { locationId })).Select(l => l.LocationId).ToList();
            // The inmate's group memberships, fetched once and captured in the predicate.
            var groupIds = await _usersService.GetGroupsByInmateIds(new List<Guid> { userId });
            // The expression only captures plain lists and the user id, so a query provider can
            // translate it. HandleUpdateInmateRequest also compiles it and runs it in memory
            // against loaded categories.
            return c => c.IsSelectedAllInmate || c.Locations.Any(l => locationIds.Contains(l.LocationId))
                || c.Groups.Any(g => groupIds.Contains(g.GroupId)) || c.Individuals.Any(i => i.UserId == userId);
        }

        /// <summary>
        /// Copies the editable scalar settings and stamps the modifier. Relations are left to the
        /// callers.
        /// </summary>
        private static void ApplyCategoryInput(Category category, CategoryInputModel model, Guid userId)
        {
            category.Name = model.Name;
            category.IsSelectedAllInmate = model.IsSelectedAllInmate;
            category.IsAnonymous = model.IsAnonymous;
            category.IsConfidential = model.IsConfidential;
            // Attachments can only be enabled on a subcategory. A top-level category always ends
            // up false whatever the input says.
            category.EnableAttachment = category.ParentId != null && model.EnableAttachment;
            category.ExpiryDate = model.ExpiryDate;
            category.Quota = model.Quota;
            category.Frequency = model.Frequency;
            category.ProcessingDeadline = model.ProcessingDeadline;
            category.HelpfulInformation = model.HelpfulInformation;
            category.ModifiedBy = userId;
            category.ModifiedDate = DateTime.Now;
        }

        /// <summary>
        /// Appends rows for the model's location, group and user ids and its additional fields. It
        /// never clears existing ones, and null input lists count as empty. It returns the same
        /// entity, so it can wrap a freshly mapped one.
        /// </summary>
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
                // The first element is the field itself. Any logic-branch fields under its options
                // follow it in the flat list.
                var fields = new List<AdditionalField> { new AdditionalField
                {
                    // The model's field type is cast to the entity enum, and options are collected
                    // into a fresh list.
                    Name = model.Name, FieldType = (FieldType)model.FieldType, IsMandatory = model.IsMandatory, FieldCharacterLimit = model.FieldCharacterLimit,
                    AdditionalFieldsOptions = new List<AdditionalFieldOption>()
                } };
                // Null option lists count as empty, so a field without options yields just itself.
                foreach (var optionModel in model.AdditionalFieldOptionModels ?? new List<AdditionalFieldOptionModel>())
                {
                    var option = new AdditionalFieldOption { OptionText = optionModel.OptionText, HasLogicBranch = optionModel.HasLogicBranch };
                    if (optionModel.HasLogicBranch)
                    {
                        // Recursion flattens nested branches. For example, field F with option O1,
                        // plain, and option O2, branching to G, yields [F, G]. F owns O1 and O2,
                        // and O2 points at G. A branch inside G would follow G in the list.
                        var branch = ToAdditionalFieldEntities(new[] { optionModel.LogicBranchField });
                        // The first element of the recursive result is the branch field itself;
                        // any later elements are its own nested branches.
                        option.ChildAdditionalField = branch[0];
                        fields.AddRange(branch);
                    }
                    // Options always attach to the outer field, fields[0], never to a branch field
                    // appended after it.
                    fields[0].AdditionalFieldsOptions.Add(option);
                }
                return fields;
            }).ToList();

        #endregion Categories

        #region Requests

        /// <summary>
        /// The statuses whose setting sends the inmate a system message.
        /// </summary>
        private static readonly Dictionary<Guid, Trigger> StatusTriggers = new Dictionary<Guid, Trigger>
        {
            [StatusIdDict[RequestStatus.InProgress]] = Trigger.InProgress,
            [StatusIdDict[RequestStatus.Approved]] = Trigger.Approved,
            [StatusIdDict[RequestStatus.Rejected]] = Trigger.Rejected
        };

        /// <summary>
        /// Inmates may read only their own requests. Staff may read one only when the filtered
        /// query finds it. Both failures throw the same NotFound, so the caller learns nothing
        /// about the request's existence.
        /// </summary>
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
            // For staff the activity log comes from the filtered query result. For inmates it
            // stays null and is treated as empty below.
            request.Activities = visible?.ActivityLogs;

            // The step in progress, as the staff list works it out: after the highest answered step, unless that
            // one was the last or was rejected.
            var workflows = request.WorkflowResponses.OrderBy(w => w.Step).ToList();
            // Worked cases for steps 1, 2 and 3. Nothing answered gives step 1. Step 1 approved
            // gives step 2. Step 2 rejected stays on step 2. All approved stays on step 3, the
            // last. A request with no steps has no current step.
            var answered = workflows.LastOrDefault(w => w.Status != WorkflowStatus.None);
            var currentStep = answered == null ? workflows.FirstOrDefault()
                : answered.Status == WorkflowStatus.Rejected || answered == workflows.Last() ? answered : workflows.FirstOrDefault(w => w.Step == answered.Step + 1);

            var activities = request.Activities ?? new List<ActivityLog>();
            // Missing group ids become Guid.Empty so a single distinct list can be sent in one
            // call. Workflow groups, assignment targets in the log and the assigned distribution
            // group are resolved together.
            var groups = await _usersService.GetDistGroupsName(workflows.Select(w => w.GroupId).Concat(activities.Select(a => a.AssignedToId ?? Guid.Empty))
                .Append(request.DistributionGroupIdAssignedTo ?? Guid.Empty).Distinct(), true);
            // Every user id the details show is collected into one batched lookup. This covers the
            // creator, modifier, assignee, response authors, log actors and targets, and step
            // respondents. A null id later resolves to a null user.
            var getUser = await UsersByIdAsync(new[] { request.CreatedBy, request.ModifiedBy, request.AssignedTo }.Concat(request.Responses.Select(r => r.CreatedBy))
                .Concat(activities.SelectMany(a => new[] { a.CreatedBy, a.AssignedToId })).Concat(workflows.Select(w => w.RespondedBy)));

            var submissions = request.Submissions.Select(s => s.AdditionalFields.ToSubmissionModel(s.Answer, s.AdditionalFields.AdditionalFieldsOptions.ToList())).ToList();
            // Each submission is linked to the branch submission whose parent field is its own
            // field, so a branch answer can be shown under the answer that opened it.
            submissions.ForEach(s => s.LogicBranch = submissions.FirstOrDefault(b => b.IsLogicBranch && b.ParentAdditionalFieldId == s.AdditionalId));
            var respondents = workflows.Where(w => w.RespondedBy.HasValue).Select(w => getUser(w.RespondedBy)).ToList();
            // Each step is mapped with the group names, the highest step number, the respondents,
            // and a flag marking the one step found as current above.
            var responseWorkflows = workflows.Select(w => w.ToWorkflowModel(groups, workflows.Last().Step, respondents, w == currentStep)).ToList();

            // Branch submissions are left out of the top list because they already appear nested.
            // The staff action flag short-circuits, so the distribution-group check runs only for
            // staff with a current step.
            var model = request.ToModel(getUser, await _locationsService.GetTopLocation(), submissions.Where(s => !s.IsLogicBranch).ToList(), responseWorkflows,
                _stringResourceService.GetResource(), isStaff && currentStep != null && await _usersService.CheckStaffInDistributionGroup(currentStep.GroupId),
                groups.FirstOrDefault(g => g.GroupId == request.DistributionGroupIdAssignedTo)?.Name, true, groupId => groups.FirstOrDefault(g => g.GroupId == groupId));
            if (!isStaff)
            {
                // Staff notes stay with the staff.
                var responses = model.Responses.ToList();
                responses.ForEach(r => r.StaffNote = null);
                model.Responses = responses;
                // The workflow notes written when a step was answered are stripped for inmates,
                // like the response notes.
                responseWorkflows.ForEach(w => w.StaffNote = null);
            }
            return model;
        }

        public async Task<Guid?> CreateRequest(CreateRequestModel request, Guid? userId, Guid? locationId)
        {
            var resource = _stringResourceService.GetResource();
            // A missing id or a top-level category both end in the same BadRequest, because the
            // null-conditional yields a null ParentId in either case.
            var subcategory = await _categoryRepository.GetCategoryDetais(request.SelectedSubCategory, false);
            if (subcategory?.ParentId == null)
            {
                throw new BadRequestException(resource.GetLocalizedString("Model is not valid"));
            }

            // Only a known user is quota-checked. A request with no user skips the quota entirely.
            if (userId.HasValue && await CheckExceedQuota(subcategory.CategoryId, userId.Value))
            {
                throw new ConflictException(resource.GetLocalizedString("Request quota exceeded"));
            }

            // A logic-branch field is asked only when the option that opens it is chosen.
            var answers = (request.Fields ?? new List<RequestFieldModel>()).Where(f => !string.IsNullOrWhiteSpace(f.FieldValue))
                .DistinctBy(f => f.AdditionalFieldId).ToDictionary(f => f.AdditionalFieldId, f => f.FieldValue);
            // A mandatory field without an answer fails only when it is asked. A top-level field
            // always is. A branch field is asked when some answer text contains its option's id,
            // ignoring case, which is how a chosen option is recognized here.
            if (subcategory.AdditionalFields.Any(f => f.IsMandatory && !answers.ContainsKey(f.Id)
                && (f.ParentOptionId == null || answers.Values.Any(a => a.Contains(f.ParentOptionId.Value.ToString(), StringComparison.OrdinalIgnoreCase)))))
            {
                throw new BadRequestException(resource.GetLocalizedString("A mandatory field has no answer"));
            }

            // One timestamp is shared by the request, its first status history row and its
            // workflow rows, so they sort together.
            var now = DateTime.Now;
            var newStatusId = StatusIdDict[RequestStatus.New];
            // The friendly number is one above the current maximum read from the repository. The
            // subcategory's confidentiality forces the request confidential, whatever the inmate
            // chose. Answers for field ids outside this subcategory are dropped, and one workflow
            // row is created per subcategory step, all unanswered, so the workflow starts at the
            // lowest step.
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
            // The creation message goes out after the save. The request is not flagged as updated
            // for its own creator, and a request with no creator gets no message at all.
            await NotifyRequestInmateAsync(entity, subcategory.Name, Trigger.Create, false);
            return entity.RequestId;
        }

        public async Task<CategorizedPagingModel> GetRequestsStaff(Guid categoryId, Guid userId, int page = 1, int items = 10, string search = "")
        {
            // Returns null when the category is unknown or is a top-level category without a
            // parent.
            var category = await _categoryRepository.GetCategoryWithRequest(categoryId);
            if (category?.ParentCategory == null) return null;

            // Bodies are stored encrypted, so the search runs here.
            var requests = (await _requestsRepository.GetRequests(categoryId).ToListAsync())
                .Where(r => string.IsNullOrWhiteSpace(search) || r.FriendlyId.ToString().Contains(search) || (r.Body ?? string.Empty).Contains(search, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(r => r.CreatedDate).ToList();
            // Every request gets the loaded category, so the mapping does not depend on each
            // request carrying its own.
            requests.ForEach(r => r.Category = category);
            // Paging follows the in-memory search, so the total counts only matching requests.
            // Newest requests come first.
            return requests.Skip((page - 1) * items).Take(items).Select(r => r.ToModel()).ToCategorisedPagingModel(category, page, items, requests.Count);
        }

        public async Task<InmateRequestsPagingModel> GetRequestsInmate(Guid userId, Guid locationId, ERequestFilter? filter, string search = "", int page = 1, int items = 10, InmateRequestsColumns sort = InmateRequestsColumns.SubmissionDate, SortDirection direction = SortDirection.Ascending, bool showClosedRequests = false)
        {
            // Without a filter the closed requests are shown only when asked for.
            var statusIds = filter.HasValue ? GetStatusId(filter.Value) : null;
            // Ids of requests with queued notifications for the user, later used to flag each
            // request as updated.
            var updatedIds = await _notificationService.GetEntityIdsByUserAndModule(userId);
            // A chosen filter decides by status alone, and showClosedRequests is ignored. The
            // search matches the friendly number as text or the category name, ignoring case.
            var requests = (await _requestsRepository.GetInmateRequestQueryModels(userId))
                .Where(r => statusIds?.Contains(r.CurrentStatusId) ?? (showClosedRequests || !r.IsClosed))
                .Where(r => string.IsNullOrWhiteSpace(search) || r.FriendlyId.ToString().Contains(search) || r.CategoryName.Contains(search, StringComparison.OrdinalIgnoreCase))
                .ToRequestModels(updatedIds.Contains).Sort(sort, direction).ToList();
            // The quota flag uses the user's own quota only, because no category is passed.
            return requests.Skip((page - 1) * items).Take(items)
                .ToInmateRequestsPagingModel(page, items, requests.Count, await CheckExceedQuota(null, userId));
        }

        public async Task<PagingModel<RequestModel>> GetRequestsStaff(List<Guid> staffLocIds, List<Guid> locationIds, Guid userId, bool hasConfidentialPermission = false, int page = 1, int items = 10, string search = "", ERequestFilter filter = ERequestFilter.AllActive, StaffRequestsColumns sort = StaffRequestsColumns.SubmissionDate, SortDirection direction = SortDirection.Ascending, bool hasProcessingDeadline = true)
        {
            var resource = _stringResourceService.GetResource();
            // A chosen location takes in the locations under it, where the inmates live.
            var locationFilter = locationIds.Any() ? locationIds.Concat(await _locationsService.GetChildrenIds(locationIds)).Distinct().ToList() : null;
            // Maps every status id to its localized name, so the repository can sort and show
            // statuses by their translated names.
            var statusNames = _statusRepository.GetStatuses().AsEnumerable().ToDictionary(s => s.StatusId, s => resource.GetLocalizedString(s.Name));
            // Only requests by inmates living in the staff member's locations, or those under
            // them, are candidates. Filtering, search, sorting and paging run in the repository,
            // which returns one page and the total count.
            var result = await _requestsRepository.GetRequestQueryModels(await InmateIdsInLocationsAsync(staffLocIds), GetStatusId(filter), search, hasConfidentialPermission,
                page, items, sort, direction, hasProcessingDeadline, null, locationFilter, statusNames, resource.GetLocalizedString("Anonymous"));
            // Group names are resolved only for the requests on this page.
            var groupIds = result.Items.Where(r => r.DistributionGroupIdAssignedTo.HasValue).Select(r => r.DistributionGroupIdAssignedTo.Value).Distinct();
            var groupNames = (await _usersService.GetDistGroupsName(groupIds, true)).ToDictionary(g => g.GroupId, g => g.Name);
            return result.Items.ToRequestModels(await _locationsService.GetTopLocation(), resource, groupNames).ToPagingModel(page, items, result.TotalCount);
        }

        public async Task<ResponseModel> GetResponseById(Guid id, Guid userId, bool viewForInmate = false)
        {
            var response = await _responseRepository.GetAsync(id);
            // Returns null for an unknown response or, in inmate view, for a response on someone
            // else's request. The request is loaded only for the inmate view.
            if (response == null || (viewForInmate && (await _requestsRepository.GetRequestAsync(response.RequestId, false))?.CreatedBy != userId)) return null;
            var model = response.ToModel(await UsersByIdAsync(new[] { response.CreatedBy }));
            if (viewForInmate) model.StaffNote = null;
            return model;
        }

        public async Task<Guid?> CreateResponse(Guid requestId, CreateResponseModel response, Guid userId, bool hasConfidentialPermission)
        {
            var request = await FindRequestAsync(requestId);
            // Confidential requests take responses only from staff with the permission.
            if (request.IsConfidential && !hasConfidentialPermission)
            {
                throw new ConflictException(_stringResourceService.GetResource().GetLocalizedString("Request is confidential"));
            }

            var entity = RequestMappings.MapResponseFromModel(requestId, response, userId);
            // The author and staff note are set on the entity after mapping.
            entity.CreatedBy = userId;
            entity.StaffNote = response.StaffNote;
            await _responseRepository.Create(entity);
            // The request's modified stamp is the response's creation time, so both show the same
            // moment.
            request.ModifiedBy = userId;
            request.ModifiedDate = entity.CreatedDate;
            await _requestsRepository.UnitOfWork.SaveEntitiesAsync();
            // The inmate gets the response message and the request is flagged as updated for them.
            await NotifyRequestInmateAsync(request, request.Category.Name, Trigger.Response);
            return entity.ResponseId;
        }

        public async Task<PagingModel<ResponseModel>> GetResponses(Guid requestId, Guid userId, bool viewByInmate, int page = 1, int items = 10, string search = "")
        {
            var request = await _requestsRepository.GetRequestAsync(requestId, false);
            // Returns null when the request is missing or, for an inmate, not their own.
            if (request == null || (viewByInmate && request.CreatedBy != userId)) return null;

            // Responses are loaded newest first, then searched in memory by body, ignoring case. A
            // null body never matches a non-empty search.
            var responses = (await _responseRepository.GetResponses(requestId).OrderByDescending(r => r.CreatedDate).ToListAsync())
                .Where(r => string.IsNullOrWhiteSpace(search) || (r.ResponseBody ?? string.Empty).Contains(search, StringComparison.OrdinalIgnoreCase)).ToList();
            var getUser = await UsersByIdAsync(responses.Select(r => r.CreatedBy));
            var models = responses.Skip((page - 1) * items).Take(items).Select(r => r.ToModel(getUser)).ToList();
            if (viewByInmate) models.ForEach(m => m.StaffNote = null);
            // The total counts the responses that survived the search, not all of them.
            return models.ToPagingModel(page, items, responses.Count);
        }

        public IEnumerable<StatusModel> GetStatuses(Guid userId, bool isEdit = false)
        {
            // Materializes every status from the repository and maps each to a model.
            return _statusRepository.GetStatuses().AsEnumerable().Select(s => s.ToModel()).ToList();
        }

        public async Task<StatusHistoryPagingModel> GetStatusChanges(Guid requestId, int page = 1, int items = 10, string search = "", StatusChangeColumns sort = StatusChangeColumns.Date, SortDirection direction = SortDirection.Descending)
        {
            var changes = await _statusChangeRepository.GetStatusChanges(requestId).ToListAsync();
            // The search matches the status name, the status comment or the creator's display
            // name, ignoring case. Null values are skipped by the comparison with true.
            var models = changes.ToStatusChangedModels(await UsersByIdAsync(changes.Select(c => c.CreatedBy)))
                .Where(c => string.IsNullOrWhiteSpace(search) || new[] { c.StatusName, c.StatusComment, c.CreatedBy.DisplayName }.Any(t => t?.Contains(search, StringComparison.OrdinalIgnoreCase) == true))
                .Sort(sort, direction).ToList();
            // The sort settings are returned with the page so the caller can render its current
            // state.
            return models.Skip((page - 1) * items).Take(items).ToStatusPagingModel(page, items, models.Count, sort, direction);
        }

        public async Task<Guid?> CreateStatusChange(Guid id, StatusChangeModel statsuChange, Guid userId)
        {
            var request = await FindRequestAsync(id);
            // The request is checked first, so a missing request still throws. An unknown status
            // id then returns null instead of an exception.
            if (_statusRepository.Get(statsuChange.StatusId) == null) return null;

            var change = statsuChange.MapStatusChangeFromModel(userId);
            await AddRequestStatusChangeAsync(request, change, userId);
            await _requestsRepository.UnitOfWork.SaveEntitiesAsync();
            // Only the InProgress, Approved and Rejected statuses send a system message. Any other
            // status still flags the request as updated for the inmate.
            await NotifyRequestInmateAsync(request, request.Category.Name, StatusTriggers.TryGetValue(change.StatusId, out var trigger) ? trigger : null);
            return change.StatusChangeId;
        }

        public async Task<bool> AssignRequest(Guid id, AssignTypeEnum assignType, Guid assignToId, Guid userId, string assignNote = null)
        {
            var request = await FindRequestAsync(id);
            var startsProgress = false;
            if (assignType == AssignTypeEnum.DistributionGroup)
            {
                // A request handed to a team waits there for one of its members.
                request.DistributionGroupIdAssignedTo = assignToId;
                // A request handed to a team drops any staff member who held it.
                request.AssignedTo = null;
                request.AssignedToName = null;
                request.AssignedDateTime = null;
            }
            else
            {
                // The distribution group, if any, is left in place, so a request can hold both a
                // team and a person. UnassignRequest then removes the person first.
                request.AssignedTo = assignToId;
                request.AssignedToName = (await _usersService.GetUserAsync(assignToId))?.DisplayName;
                request.AssignedDateTime = DateTime.Now;
                // A new request is in progress once someone has it (UpdateRequestsAssignToStaff turns this back).
                startsProgress = request.CurrentStatusId == StatusIdDict[RequestStatus.New];
                if (startsProgress)
                {
                    await SetRequestStatusAsync(request, StatusIdDict[RequestStatus.InProgress], userId);
                }
            }

            // Each assignment, to a person or a team, is logged with its target, type and note.
            await _activityLogRepository.AddActivityLogAsync(new ActivityLog
            {
                RequestId = id, CreatedDate = DateTime.Now, CreatedBy = userId, Action = ActivitiesAsEnum.Assign, AssignedToId = assignToId, AssignedToType = assignType, AssignNote = assignNote
            });
            request.ModifiedBy = userId;
            request.ModifiedDate = DateTime.Now;
            await _requestsRepository.UnitOfWork.SaveEntitiesAsync();
            // The inmate hears only when the assignment moved the request from New to InProgress,
            // and only after the save.
            if (startsProgress) await NotifyRequestInmateAsync(request, request.Category.Name, Trigger.InProgress);
            return true;
        }

        /// <summary>
        /// Sets the anonymity flag through the shared helper, which also stamps the modifier and
        /// commits.
        /// </summary>
        public Task<bool> UpdateAnonymityAsync(Guid id, bool isAnonymous, Guid userId) => UpdateRequestFlagAsync(id, userId, r => r.IsAnonymous = isAnonymous);

        /// <summary>
        /// Takes the request from its staff member, back to New as UpdateRequestsAssignToStaff does, or else from its team;
        /// false when it has neither.
        /// </summary>
        public async Task<bool> UnassignRequest(Guid requestId, Guid userId)
        {
            var request = await FindRequestAsync(requestId);
            var log = new ActivityLog { RequestId = requestId, CreatedDate = DateTime.Now, CreatedBy = userId, Action = ActivitiesAsEnum.UnAssign };
            // A staff member takes precedence over a team, so one call removes only the person
            // when both are set.
            if (request.AssignedTo.HasValue)
            {
                log.AssignedToId = request.AssignedTo;
                log.AssignedToType = AssignTypeEnum.User;
                request.AssignedTo = null;
                request.AssignedToName = null;
                request.AssignedDateTime = null;
                // Only InProgress goes back to New. A request in any other status keeps it.
                if (request.CurrentStatusId == StatusIdDict[RequestStatus.InProgress])
                {
                    await SetRequestStatusAsync(request, StatusIdDict[RequestStatus.New], userId);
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
                // With nothing assigned the method returns false and writes no log and no change.
                return false;
            }

            await _activityLogRepository.AddActivityLogAsync(log);
            request.ModifiedBy = userId;
            request.ModifiedDate = log.CreatedDate;
            return await _requestsRepository.UnitOfWork.SaveEntitiesAsync();
        }

        /// <summary>
        /// Sets the confidentiality flag through the shared helper, which also stamps the modifier
        /// and commits.
        /// </summary>
        public Task<bool> UpdateConfidential(Guid id, bool isConfidential, Guid userId) => UpdateRequestFlagAsync(id, userId, r => r.IsConfidential = isConfidential);

        /// <summary>
        /// Loads the live request, applies the single change, stamps the modifier and commits. A
        /// missing or deleted request throws NotFound.
        /// </summary>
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
            // Every operation that goes through this helper therefore refuses requests that are
            // already soft-deleted.
            if (request == null || request.IsDeleted)
            {
                throw new NotFoundException(_stringResourceService.GetResource().GetLocalizedString("Request not found"));
            }
            return request;
        }

        /// <summary>
        /// Builds a status change holding only the status id and records it the same way as a
        /// staff-made change.
        /// </summary>
        private Task SetRequestStatusAsync(Request request, Guid statusId, Guid userId) =>
            AddRequestStatusChangeAsync(request, new StatusChangeModel { StatusId = statusId }.MapStatusChangeFromModel(userId), userId);

        /// <summary>
        /// Adds the history row and moves the request's status and modified stamp together, so they
        /// never disagree. Nothing is saved here; the caller commits.
        /// </summary>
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
            // Requests without a creator id get neither a message nor a notification.
            if (request.CreatedBy is not Guid inmateId) return;
            // With no trigger only the update notification is queued.
            if (trigger.HasValue)
            {
                await _messageService.SendSystemMessage(trigger.Value, new List<Guid> { inmateId }, new SystemMessageInformation
                {
                    DisplayName = request.CreatedByName, CategoryName = categoryName, FriendlyId = request.FriendlyId.ToString(), RequestId = request.RequestId
                });
            }
            if (markUpdated) await _notificationService.SetQueuedNotificationAsync(inmateId, request.RequestId, DateTime.Now);
        }

        /// <summary>
        /// The inmates living in the staff member's locations or any location below them, as a list
        /// of ids.
        /// </summary>
        private async Task<List<Guid>> InmateIdsInLocationsAsync(List<Guid> staffLocIds) =>
            (await _usersService.GetAllUsersWithChildLocationsAsync(UserType.Inmate, staffLocIds, new List<Guid>())).Select(u => u.UserId).ToList();

        /// <summary>
        /// A lookup of the users with the given ids; an id the users service does not know gives a user without a name.
        /// </summary>
        private async Task<Func<Guid?, UserModel>> UsersByIdAsync(IEnumerable<Guid?> ids)
        {
            // Nulls and duplicates are dropped, and the users service is not called at all when no
            // ids remain.
            var wanted = ids.Where(i => i.HasValue).Select(i => i.Value).Distinct().ToList();
            var users = wanted.Any() ? (await _usersService.GetUsersAsync(wanted)).ToDictionary(u => u.UserId) : new Dictionary<Guid, UserModel>();
            return id => id is Guid g ? users.GetValueOrDefault(g) ?? new UserModel { UserId = g, DisplayName = string.Empty } : null;
        }

        #endregion Requests

        #region Workflows

        /// <summary>
        /// Staff's soft delete.
        /// </summary>
        public async Task<bool> DeleteRequest(Guid id, Guid userId)
        {
            // A request that is already deleted throws NotFound here, so a second delete fails
            // instead of restamping it.
            var request = await FindRequestAsync(id);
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
            // Someone else's request is reported as not found, not forbidden, so its existence is
            // not revealed.
            if (request.CreatedBy != userId)
            {
                throw new NotFoundException(_stringResourceService.GetResource().GetLocalizedString("Request not found"));
            }
            // A request that is no longer open is left alone and false is returned without a save.
            if (!OpenStatusIds.Contains(request.CurrentStatusId)) return false;
            await SetRequestStatusAsync(request, StatusIdDict[RequestStatus.Cancelled], userId);
            return await _requestsRepository.UnitOfWork.SaveEntitiesAsync();
        }

        /// <summary>
        /// Status changes, staff notes and workflow notes, oldest first.
        /// </summary>
        public async Task<PagingModel<TimelineModel>> GetTimeline(Guid userId, Guid requestId, int page, int items)
        {
            var request = await FindRequestAsync(requestId);
            // Every activity type is requested, and only entries carrying a note are kept.
            var notes = (await _activityLogRepository.GetActivityByRequestId(requestId, Enum.GetValues<ActivitiesAsEnum>().ToList()))
                .Where(a => !string.IsNullOrEmpty(a.AssignNote)).ToList();
            // Only answered steps that carry a staff note appear.
            var workflowNotes = request.WorkflowResponses.Where(w => w.RespondedBy.HasValue && !string.IsNullOrEmpty(w.StaffNote)).ToList();
            // One batched user lookup covers the status authors, the note authors and the step
            // respondents.
            var getUser = await UsersByIdAsync(request.StatusHistory.Select(s => s.CreatedBy).Concat(notes.Select(n => (Guid?)n.CreatedBy)).Concat(workflowNotes.Select(w => w.RespondedBy)));

            // The three kinds of entry are merged and ordered oldest first by their creation time.
            var entries = request.StatusHistory.ToTimelineModels(getUser, _stringResourceService.GetResource())
                .Concat(notes.Select(n => n.ToStaffAssignNoteTimelineModel(getUser)))
                .Concat(workflowNotes.Select(w => w.ToStaffNoteTimelineModel(getUser)))
                .OrderBy(t => t.CreatedDate).ToList();
            // Bad paging input is corrected rather than rejected. For example, page 0 with 0 items
            // becomes page 1 with 10 items.
            if (page < 1) page = 1;
            if (items < 1) items = 10;
            return entries.Skip((page - 1) * items).Take(items).ToPagingModel(page, items, entries.Count);
        }

        /// <summary>
        /// Closes the inmate's open requests; userId is empty for the integration client.
        /// </summary>
        public async Task<bool> CloseInmateRequests(Guid userId, Guid inmateId)
        {
            // Only open requests of that inmate are closed. Each gets a Closed status change and a
            // log entry, and no message is sent.
            await CloseRequestsAsync(await _requestsRepository.GetRequestsByCreated(inmateId).Where(r => OpenStatusIds.Contains(r.CurrentStatusId)).ToListAsync(),
                userId, ActivitiesAsEnum.CloseWithoutResponse);
            return await _requestsRepository.UnitOfWork.SaveEntitiesAsync();
        }

        /// <summary>
        /// Approves the step named in the model, on the request found by id.
        /// </summary>
        public async Task<bool> ApproveWorkflowRequest(Guid requestId, Guid userId, StaffResponseWorkflowModel model, bool hasConfidentialPermission) =>
            await AnswerWorkflowStepAsync(await FindRequestAsync(requestId), model.WorkflowId, userId, true, model.StaffNote, model.ResponseBody, hasConfidentialPermission);

        /// <summary>
        /// Rejects the given step on the request named in the model.
        /// </summary>
        public async Task<bool> RejectWorkflowResponse(Guid workflowId, Guid userId, CreateResponseModel model, bool hasConfidentialPermission) =>
            await AnswerWorkflowStepAsync(await FindRequestAsync(model.RequestId), workflowId, userId, false, model.StaffNote, model.ResponseBody, hasConfidentialPermission);

        /// <summary>
        /// The open requests of an inmate who moved go to the new location; those whose subcategory is not open to the
        /// inmate there are closed.
        /// </summary>
        public async Task<bool> HandleUpdateInmateRequest(Guid staffUserId, RequestLocationModel model)
        {
            // The predicate is compiled once and run in memory against each loaded request's
            // category.
            var isOpen = (await OpenToInmate(model.InmateId, model.LocationId)).Compile();
            // Filters ignored, so that requests under an earlier (deleted) version of their subcategory come too.
            var requests = await _requestsRepository.GetRequestUpdateLocations(model.InmateId).Include(r => r.Category).ThenInclude(c => c.Individuals)
                .IgnoreQueryFilters().Where(r => !r.IsDeleted && OpenStatusIds.Contains(r.CurrentStatusId)).ToListAsync();
            // Every open request moves to the new location, including those about to be closed.
            requests.ForEach(r => r.LocationId = model.LocationId);

            // A request is closed when its category is no longer open to the inmate at the new
            // location.
            var closing = requests.Where(r => !isOpen(r.Category)).ToList();
            await CloseRequestsAsync(closing, staffUserId, ActivitiesAsEnum.CloseByLocationUpdated);
            await _requestsRepository.UnitOfWork.SaveEntitiesAsync();
            // Closed requests are only flagged as updated for the inmate; no system message is
            // sent.
            foreach (var request in closing) await NotifyRequestInmateAsync(request, request.Category.Name, null);
            return true;
        }

        /// <summary>
        /// Delegates to the repository and returns the requests it reports.
        /// </summary>
        public Task<List<Request>> UpdateRequestsAssignToStaff(Guid staffId) => _requestsRepository.UpdateRequestsAssignToStaff(staffId);

        /// <summary>
        /// The inmate's requests, deleted ones too, go with everything under them; then their files.
        /// </summary>
        public async Task DeleteDataOfOffboardedUser(Guid staffUserId, Guid inmateUserId)
        {
            // Query filters are ignored, so soft-deleted requests are removed as well.
            var requests = await _requestsRepository.GetRequestsByCreated(inmateUserId).Include(r => r.RequestAttachments).IgnoreQueryFilters().ToListAsync();
            // File ids come from every attachment plus the request's own FileId where set.
            var fileIds = requests.SelectMany(r => r.RequestAttachments.Select(a => a.FileId)).Concat(requests.Where(r => r.FileId.HasValue).Select(r => r.FileId.Value)).ToList();
            _requestsRepository.DeleteRequests(requests);
            await _requestsRepository.UnitOfWork.SaveEntitiesAsync();
            // Files are deleted only after the rows are committed. A failure here leaves the rows
            // deleted and the files stored.
            if (fileIds.Any()) await _fileStorageService.DeleteFiles(fileIds);
        }

        /// <summary>
        /// Location ids are stored as one comma-separated string. Empty entries are skipped, no
        /// stored row gives an empty list, and Guid.Parse throws on a malformed entry.
        /// </summary>
        public async Task<List<Guid>> GetDefaultLocations(Guid userId) =>
            (await _userDefaultLocationRepository.GetByUserIdAsync(userId))?.LocationIds.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(Guid.Parse).ToList()
                ?? new List<Guid>();

        public async Task<bool> SetDefaultLocations(Guid userId, List<Guid> locationIds)
        {
            var entity = await _userDefaultLocationRepository.GetByUserIdAsync(userId);
            // The row is created on first use, then overwritten on later calls.
            if (entity == null) _userDefaultLocationRepository.Add(entity = new UserDefaultLocation { UserId = userId });
            // Ids are joined with commas, for example two ids A and B become "A,B". A null list is
            // stored as an empty string, which reads back as an empty list.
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
            // Only the lowest unanswered step of an open request may be answered. With step 1
            // approved and steps 2 and 3 unanswered, answering step 3 throws Conflict.
            if (request.CurrentStatus.IsClosed || workflow != request.WorkflowResponses.Where(w => w.Status == WorkflowStatus.None).OrderBy(w => w.Step).FirstOrDefault())
            {
                throw new ConflictException(resource.GetLocalizedString("Workflow step is not open"));
            }
            // The caller must belong to the step's distribution group, as decided by the users
            // service.
            if (!await _usersService.CheckStaffInDistributionGroup(workflow.GroupId))
            {
                throw new ConflictException(resource.GetLocalizedString("Not a member of the workflow group"));
            }

            var now = DateTime.Now;
            // The step records the decision, the responder, the time and the staff note.
            workflow.Status = approve ? WorkflowStatus.Approved : WorkflowStatus.Rejected;
            workflow.RespondedBy = userId;
            workflow.RespondedAt = now;
            workflow.StaffNote = staffNote;
            await _activityLogRepository.AddActivityLogAsync(new ActivityLog
            {
                RequestId = request.RequestId, CreatedDate = now, CreatedBy = userId, Action = approve ? ActivitiesAsEnum.Approve : ActivitiesAsEnum.Reject
            });
            // A response to the inmate sets the Response message. A status change further down
            // replaces it with the status message, so the inmate gets one message.
            Trigger? trigger = null;
            if (!string.IsNullOrWhiteSpace(responseBody))
            {
                var response = RequestMappings.MapResponseFromModel(request.RequestId, new CreateResponseModel { ResponseBody = responseBody }, userId);
                response.CreatedBy = userId;
                await _responseRepository.Create(response);
                trigger = Trigger.Response;
            }
            // A rejection at any step ends the request as Rejected. An approval ends it as
            // Approved only when no step is left unanswered, for example on step 3 after steps 1
            // and 2 were approved.
            if (!approve || request.WorkflowResponses.All(w => w.Status != WorkflowStatus.None))
            {
                var statusId = StatusIdDict[approve ? RequestStatus.Approved : RequestStatus.Rejected];
                await SetRequestStatusAsync(request, statusId, userId);
                // Both the Approved and Rejected status ids are keys in StatusTriggers, so this
                // lookup always finds a trigger.
                trigger = StatusTriggers[statusId];
            }
            request.ModifiedBy = userId;
            request.ModifiedDate = now;
            // The step, log, response and status change commit together before the inmate is
            // notified.
            await _requestsRepository.UnitOfWork.SaveEntitiesAsync();
            await NotifyRequestInmateAsync(request, request.Category.Name, trigger);
            return true;
        }

        /// <summary>
        /// Closes each given request with its own status change and log entry. Nothing is saved
        /// here, and an empty sequence changes nothing.
        /// </summary>
        private async Task CloseRequestsAsync(IEnumerable<Request> requests, Guid userId, ActivitiesAsEnum action)
        {
            foreach (var request in requests)
            {
                await SetRequestStatusAsync(request, StatusIdDict[RequestStatus.Closed], userId);
                await _activityLogRepository.AddActivityLogAsync(new ActivityLog { RequestId = request.RequestId, CreatedDate = DateTime.Now, CreatedBy = userId, Action = action });
            }
        }

        #endregion Workflows
    }
}

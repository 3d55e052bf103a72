/*
 * Entity Framework Core data access for categories, their subcategories, workflows and per-user
 * request quotas, all running through one RequestsContext. Read methods either return composable
 * IQueryables or load single entities or lists, often untracked, and several bypass the context's
 * global query filters. Write methods only stage changes on the context, and nothing is written
 * until the caller saves through UnitOfWork, which is that same context. CheckExceedQuota counts a
 * user's requests inside the current day, week or month.
 */
using Microsoft.EntityFrameworkCore;
using Requests.Infrastructure.Abstractions;
using Requests.Infrastructure.Entities;
using Requests.Infrastructure.Models.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Requests.Infrastructure.Repository
{
    public class CategoryRepository : ICategoryRepository
    {
        private readonly RequestsContext _context;

        public CategoryRepository(RequestsContext context)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        /// <summary>
        /// Returns the context itself, so one save commits everything this repository has staged.
        /// </summary>
        public IUnitOfWork UnitOfWork => _context;

        public IQueryable<Entities.Category> GetCategoriesIgnoredFilter(Expression<Func<Entities.Category, bool>> expression)
        {
            // Builds on GetCategories, so the Children and ParentCategory includes and no-tracking
            // carry over. IgnoreQueryFilters also lets filtered-out rows through before the
            // caller's predicate is applied.
            return GetCategories().IgnoreQueryFilters().Where(expression).AsNoTracking();
        }

        public IQueryable<Entities.Category> GetCategories()
        {
            return _context.Categories
                .Include(x => x.Children)
                .Include(x => x.ParentCategory).AsNoTracking();
        }

        /// <summary>
        /// An empty list matches no category.
        /// </summary>
        public IQueryable<Entities.Category> GetCategories(List<Guid?> CategoryIds)
        {
            return _context.Categories
                .Where(c => CategoryIds.Contains(c.CategoryId))
                .AsNoTracking();
        }

        /// <summary>
        /// Returns only direct children of the given category, not deeper descendants.
        /// </summary>
        public IQueryable<Entities.Category> GetSubcategories(Guid categoryId)
        {
            return _context.Categories
                .Include(x => x.ParentCategory)
                .Include(x => x.Children)
                      .Where(c => c.ParentId == categoryId)
                      .AsNoTracking();
        }

        /// <summary>
        /// The match is on CategoryId alone. A category with no ExpiryDate passes, and one with an
        /// expiry must be later than the current UTC time, so an expired category gives null. Pass
        /// isNoTracking false to get an entity the context tracks for later updates.
        /// </summary>
        public async Task<Entities.Category> GetSubcategoryById(Guid categoryId, bool isNoTracking = true, bool isIgnoreQueryFilters = true)
        {
            var category = _context.Categories
                     .Include(c => c.AdditionalFields)
                            .ThenInclude(c => c.AdditionalFieldsOptions)
                            .ThenInclude(c => c.ChildAdditionalField)
                     .Where(c => c.ExpiryDate.HasValue ? c.ExpiryDate > DateTime.UtcNow : true);

            if (isIgnoreQueryFilters)
            {
                category = category.IgnoreQueryFilters();
            }

            if (isNoTracking)
            {
                category = category.AsNoTracking();
            }

            return await category.FirstOrDefaultAsync(c => c.CategoryId == categoryId);
        }

        /// <summary>
        /// Returns true while the user is still under quota. With quota 3, two requests in the
        /// window give true and three give false. Any frequency other than the three handled leaves
        /// both bounds at DateTime.MinValue.
        /// </summary>
        public bool CheckExceedQuota(Guid userId, QuotaFrequency frequency, int quota, List<Guid> subcategoryIds, Guid? categoryId = null)
        {
            DateTime startTime = default, endTime = default;

            // Window bounds use local time, while the expiry checks elsewhere use UTC.
            var today = DateTime.Now;

            switch (frequency)
            {
                case QuotaFrequency.Day:
                    startTime = today.Date;
                    // The end is the last tick of the day, 23:59:59.9999999, so the inclusive <=
                    // comparison covers the whole day.
                    endTime = startTime.AddDays(1).AddTicks(-1);
                    break;

                case QuotaFrequency.Week:
                    //Assuming Monday as start of the week
                    var startDayOfWeek = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
                    startTime = startDayOfWeek.Date;
                    // Runs from Monday 00:00 to the last tick of the following Sunday.
                    endTime = startTime.AddDays(7).Date.AddTicks(-1);
                    break;

                case QuotaFrequency.Month:
                    // On 15 March this runs from 1 March 00:00 to the last tick of 31 March,
                    // because AddMonths handles month length.
                    startTime = new DateTime(today.Year, today.Month, 1, 0, 0, 0);
                    endTime = new DateTime(today.Year, today.Month, 1, 0, 0, 0).AddMonths(1).AddTicks(-1);
                    break;

            }

            var query = _context.Requests.Where(r => r.CreatedBy == userId && r.CreatedDate >= startTime && r.CreatedDate <= endTime);

            // A non-empty subcategory list takes precedence over categoryId. With neither, all of
            // the user's requests in the window count.
            if (categoryId.HasValue && !subcategoryIds.Any())
            {
                query = query.Where(r => r.CategoryId == categoryId.Value);
            }

            if (subcategoryIds.Any())
            {
                query = query.Where(r => subcategoryIds.Contains(r.CategoryId));
            }

            return query.Count() < quota;
        }

        public async Task<UserRequestQuota> GetUserRequestQuotaByUserId(Guid userId)
        {
            // Gives null when the user has no quota row. The result is tracked.
            return await _context.RequestQuotas.FirstOrDefaultAsync(x => x.UserId == userId);
        }

        public IQueryable<Entities.Category> GetAllUnexpiredSubcategories(Guid? categoryId = null, bool isIgnoreQueryFilter = false)
        {
            // With categoryId, this returns that category's direct children. Without it, every
            // category that has a parent. Expiry is checked against UTC as in GetSubcategoryById.
            var category = _context.Categories
                    .Where(c => (categoryId.HasValue ? c.ParentId == categoryId : c.ParentId.HasValue) && (c.ExpiryDate.HasValue ? c.ExpiryDate > DateTime.UtcNow : true))
                  .AsNoTracking();

            if (isIgnoreQueryFilter)
                category = category.IgnoreQueryFilters();

            return category;
        }

        public List<Guid> GetCategoryIdsByRootId(Guid rootCategoryId)
        {
            // Includes rows hidden by query filters and returns only ids.
            return _context.Categories.IgnoreQueryFilters().Where(r => r.RootOriginalCategoryId.Value == rootCategoryId).Select(x => x.CategoryId).ToList();
        }

        public async Task<Entities.Category> GetCategoryWithoutRelated(Guid id)
        {
            return await _context.Categories
                .IgnoreQueryFilters()
                .FirstOrDefaultAsync(c => c.CategoryId == id);
        }

        public async Task<Entities.Category> GetCategoryWithRequest(Guid? id)
        {
            // An untracked read of the category's parent, children, requests and workflows,
            // including filtered-out rows.
            return await _context.Categories
                .IgnoreQueryFilters()
                .Include(x => x.ParentCategory)
                .Include(x => x.Children)
                .Include(x => x.Requests)
                .Include(x => x.RequestWorkflows)
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.CategoryId == id);
        }

        public async Task<Entities.Category> GetCategoryDetais(Guid id, bool isIgnoreQueryFilters = true)
        {
            // AdditionalFields is included twice to load two branches, the options with their
            // child fields and the parent option. Identity resolution makes a field reached by
            // both paths one shared instance.
            var query =
                _context.Categories
                .Include(c => c.Individuals)
                .Include(c => c.RequestWorkflows)
                .Include(c => c.Groups)
                .Include(c => c.Locations)
                .Include(c => c.AdditionalFields)
                    .ThenInclude(f => f.AdditionalFieldsOptions)
                    .ThenInclude(o => o.ChildAdditionalField)
                .Include(c => c.AdditionalFields)
                .ThenInclude(f => f.ParentOption)
                .AsNoTrackingWithIdentityResolution();

            if (isIgnoreQueryFilters)
                query = query.IgnoreQueryFilters();

            return await query.FirstOrDefaultAsync(x => x.CategoryId == id);
        }

        public async Task<Guid> Create(Category entity)
        {
            // Only stages the insert and returns the key the entity holds after being added. The
            // row is written on save.
            await _context.Categories.AddAsync(entity);
            return entity.CategoryId;
        }

        public void Delete(Category entity)
        {
            // Delete and Update stage changes only. They take effect when UnitOfWork is saved.
            _context.Remove(entity);
        }

        public void Update(Category entity)
        {
            _context.Update(entity);
        }

        public T OriginalValues<T>(T t) where T : class
        {
            // Builds a new object from the values the context recorded when the entity was loaded.
            // Compare it with CurrentValues to see what changed.
            return _context.Entry(t).OriginalValues.ToObject() as T;
        }

        public T CurrentValues<T>(T t) where T : class
        {
            return _context.Entry(t).CurrentValues.ToObject() as T;
        }

        public Category Get(Guid? id)
        {
            // Synchronous and tracked, and it ignores query filters, so soft-deleted categories
            // are returned too.
            return _context.Categories.Where(x => x.CategoryId == id).IgnoreQueryFilters().FirstOrDefault();
        }

        public async Task<List<Category>> GetCategoriesToDelete(DateTime timeConstant)
        {
            // Finds soft-deleted categories whose DeletedDate is before the cutoff, as candidates
            // for DeleteCategories followed by a save.
            return await _context.Categories.Where(e => e.IsDeleted && e.DeletedDate < timeConstant).IgnoreQueryFilters().ToListAsync();
        }

        public void DeleteCategories(List<Category> categories)
        {
            _context.Categories.RemoveRange(categories);
        }

        public async Task<Entities.Category> GetCategoryByIdAsync(Guid categoryId, bool isIgnoreQueryFilter = false)
        {
            var query = _context.Categories
                    .Include(c => c.Locations)
                    .Include(c => c.Groups)
                    .Include(c => c.Individuals)
                    .Include(c => c.Requests)
                      .ThenInclude(r => r.Submissions)
                    .Include(c => c.AdditionalFields)
                      .ThenInclude(a => a.AdditionalFieldsOptions)
                    .Include(c => c.RequestWorkflows)
                    .Where(c => c.CategoryId == categoryId);
            if (isIgnoreQueryFilter) query = query.IgnoreQueryFilters();

            return await query.FirstOrDefaultAsync();
        }

        public void DeleteAdditionalFields(List<AdditionalField> additionalFields)
        {
            _context.AdditionalFields.RemoveRange(additionalFields);
        }

        public void DeleteCategoryInGroups(List<CategoryInGroup> groups)
        {
            _context.Groups.RemoveRange(groups);
        }

        public void DeleteCategoryInIndividuals(List<UserCategory> individuals)
        {
            _context.Individuals.RemoveRange(individuals);
        }

        public void DeleteCategoryInLocations(List<CategoryInLocation> locations)
        {
            _context.Locations.RemoveRange(locations);
        }

        public IQueryable<RequestWorkflow> GetCategoryWorkflows(Guid categoryId)
        {
            // Tracked, so the entities returned here can be soft-deleted by
            // DeleteCategoryWorkflows and saved. Query filters still apply.
            return _context.RequestWorkflows.Where(x => x.CategoryId == categoryId);
        }

        /// <summary>
        /// Soft delete that only sets flags, using one timestamp for the whole batch. The changes
        /// persist only for entities this context tracks when it saves.
        /// </summary>
        public void DeleteCategoryWorkflows(List<RequestWorkflow> workflows, Guid userId)
        {
            var today = DateTime.Now;
            foreach (var item in workflows)
            {
                item.IsDeleted = true;
                item.DeletedBy = userId;
                item.DeletedDateTime = today;
            }
        }

        public void AddCategoryWorkflows(IEnumerable<RequestWorkflow> workflows)
        {
            _context.RequestWorkflows.AddRange(workflows);
        }

        public async Task<bool> CheckDistGroupInCategory(Guid groupId)
        {
            // True when the group is on a non-deleted workflow of any category, or has a response
            // with status None on a request whose current status is in StatusHelper.OpenStatusIds.
            return await _context.Categories.IgnoreQueryFilters()
                .AnyAsync(c => c.RequestWorkflows.Any(rw => rw.GroupId == groupId && !rw.IsDeleted) || c.Requests.Any(r => r.WorkflowResponses.Any(wr => wr.GroupId == groupId && wr.Status == WorkflowStatus.None) && StatusHelper.OpenStatusIds.Contains(r.CurrentStatusId)));
        }


        public async Task<List<Category>> GetSubcategories(string keyword)
        {
            // Active subcategories only. A category expiring today is still included, because the
            // comparison is against DateTime.Today with >=.
            var query = _context.Categories.Include(c => c.Locations).Include(c => c.Groups).Include(c => c.Individuals).Include(c => c.ParentCategory).Where(c => !c.IsDeleted && c.ParentId.HasValue)
                .Where(c => !c.ExpiryDate.HasValue || (c.ExpiryDate.HasValue && c.ExpiryDate >= DateTime.Today));
            if (!string.IsNullOrWhiteSpace(keyword))
            {
                // Category and parent names are lowercased before the Contains test, and the
                // keyword is compared as passed in.
                query = query.Where(c => c.Name.ToLower().Contains(keyword) || c.ParentCategory.Name.ToLower().Contains(keyword));
            }
            return await query.ToListAsync();
        }

        public async Task<Category> GetArticleEntityDetails(Guid id)
        {
            // Tracked, and it applies both the query filters and an explicit IsDeleted check.
            return await _context.Categories.Include(c => c.ParentCategory).Where(c => !c.IsDeleted)
                .FirstOrDefaultAsync(c => c.CategoryId == id);
        }
    }
}

/*
 * Declares data access for categories: queries come back as IQueryable so callers can add filters
 * before they run, while lookups by id are awaited tasks. Several lookups take optional flags for
 * tracking and for ignoring query filters, and all default to a value set in their signature.
 * Delete and add methods return nothing, so the caller decides when to save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Requests.Infrastructure.Entities;
using Requests.Infrastructure.Models.Enums;

namespace Requests.Infrastructure.Abstractions
{
    /// <summary>
    /// Data access for categories, their subcategories and what hangs off them; changes are saved
    /// through the unit of work.
    /// </summary>
    public interface ICategoryRepository
    {
        IUnitOfWork UnitOfWork { get; }

        /// <summary>
        /// Takes a predicate built by the caller instead of fixed arguments.
        /// </summary>
        IQueryable<Category> GetCategoriesIgnoredFilter(Expression<Func<Category, bool>> expression);

        IQueryable<Category> GetCategories();

        /// <summary>
        /// Ids are nullable Guids here, unlike most other id parameters.
        /// </summary>
        IQueryable<Category> GetCategories(List<Guid?> CategoryIds);

        IQueryable<Category> GetSubcategories(Guid categoryId);

        Task<Category> GetSubcategoryById(Guid categoryId, bool isNoTracking = true, bool isIgnoreQueryFilters = true);

        /// <summary>
        /// Answers synchronously with a bool; categoryId is optional and defaults to null.
        /// </summary>
        bool CheckExceedQuota(Guid userId, QuotaFrequency frequency, int quota, List<Guid> subcategoryIds, Guid? categoryId = null);

        Task<UserRequestQuota> GetUserRequestQuotaByUserId(Guid userId);

        IQueryable<Category> GetAllUnexpiredSubcategories(Guid? categoryId = null, bool isIgnoreQueryFilter = false);

        /// <summary>
        /// Returns a list of ids, not a query.
        /// </summary>
        List<Guid> GetCategoryIdsByRootId(Guid rootCategoryId);

        Task<Category> GetCategoryWithoutRelated(Guid id);

        Task<Category> GetCategoryWithRequest(Guid? id);

        Task<Category> GetCategoryDetais(Guid id, bool isIgnoreQueryFilters = true);

        /// <summary>
        /// Returns the Guid key of the new category.
        /// </summary>
        Task<Guid> Create(Category entity);

        /// <summary>
        /// Synchronous lookup that accepts a null id.
        /// </summary>
        Category Get(Guid? id);

        Task<Category> GetCategoryByIdAsync(Guid categoryId, bool isIgnoreQueryFilter = false);

        void DeleteAdditionalFields(List<AdditionalField> additionalFields);

        void DeleteCategoryInGroups(List<CategoryInGroup> groups);

        void DeleteCategoryInIndividuals(List<UserCategory> individuals);

        void DeleteCategoryInLocations(List<CategoryInLocation> locations);

        IQueryable<RequestWorkflow> GetCategoryWorkflows(Guid categoryId);

        /// <summary>
        /// Unlike the other deletes, this one also takes the id of the acting user.
        /// </summary>
        void DeleteCategoryWorkflows(List<RequestWorkflow> workflows, Guid userId);

        void AddCategoryWorkflows(IEnumerable<RequestWorkflow> workflows);

        Task<bool> CheckDistGroupInCategory(Guid groupId);

        /// <summary>
        /// Takes a keyword instead of a parent id, and returns a list instead of a query.
        /// </summary>
        Task<List<Category>> GetSubcategories(string keyword);

        Task<Category> GetArticleEntityDetails(Guid id);
    }
}

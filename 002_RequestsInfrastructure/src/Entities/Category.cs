/*
 * Entity for categories and subcategories: ParentId and Children form the tree. Its collections
 * link a category to its requests, workflow steps, individual users, groups, locations and
 * additional fields.
 */
using System;
using System.Collections.Generic;
using Requests.Infrastructure.Models.Enums;

namespace Requests.Infrastructure.Entities
{
    /// <summary>
    /// A top-level category (ParentId null) or a subcategory that requests are filed under.
    /// </summary>
    public class Category
    {
        public Guid CategoryId { get; set; }
        public int FriendlyId { get; set; }
        public string Name { get; set; }
        public DateTime CreatedDate { get; set; }
        public Guid CreatedBy { get; set; }
        public Guid? ModifiedBy { get; set; }
        public DateTime? ModifiedDate { get; set; }
        /// <summary>
        /// IsDeleted, DeletedBy and DeletedDate record a deletion on the row itself.
        /// </summary>
        public bool IsDeleted { get; set; }
        public Guid? DeletedBy { get; set; }
        public DateTime? DeletedDate { get; set; }
        public bool IsAnonymous { get; set; }
        public bool IsConfidential { get; set; }
        public Guid? ParentId { get; set; }
        public Category ParentCategory { get; set; }
        /// <summary>
        /// Nullable links to other categories held as bare ids, with no navigation property.
        /// </summary>
        public Guid? OriginalCategoryId { get; set; }
        public Guid? RootOriginalCategoryId { get; set; }
        public DateTime? ExpiryDate { get; set; }
        public bool IsSelectedAllInmate { get; set; }
        /// <summary>
        /// Quota goes with Frequency; both are nullable, as are the matching fields of
        /// UserRequestQuota.
        /// </summary>
        public int? Quota { get; set; }
        public QuotaFrequency? Frequency { get; set; }
        public bool EnableAttachment { get; set; }
        public int? ProcessingDeadline { get; set; }
        public string HelpfulInformation { get; set; }
        public ICollection<Category> Children { get; set; }
        public ICollection<Request> Requests { get; set; }
        public ICollection<RequestWorkflow> RequestWorkflows { get; set; }
        public ICollection<UserCategory> Individuals { get; set; }
        public ICollection<CategoryInGroup> Groups { get; set; }
        public ICollection<CategoryInLocation> Locations { get; set; }
        public ICollection<AdditionalField> AdditionalFields { get; set; }
    }
}

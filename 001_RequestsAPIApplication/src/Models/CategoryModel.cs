/*
 * Read shape of a category. It holds the Guid and FriendlyId, creation and modification data, the
 * parent link, flags, the subcategory count, expiry, the deleted state and quota settings.
 */
using System;
using Requests.Infrastructure.Models.Enums;

namespace Requests.API.Application.Models
{
    public class CategoryModel
    {
        public Guid CategoryId { get; set; }
        public int FriendlyId { get; set; }
        public string Name { get; set; }
        public DateTime CreatedDate { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime ModifiedDate { get; set; }
        public Guid? ParentId { get; set; }
        public bool IsAnonymous { get; set; }
        public bool IsConfidential { get; set; }
        public int NoOfSubcategories { get; set; }
        public DateTime? ExpiryDate { get; set; }
        public bool IsDeleted { get; set; }
        public int? Quota { get; set; }
        public QuotaFrequency? Frequency { get; set; }
        /// <summary>
        /// Kept as a separate flag beside the nullable Quota and Frequency.
        /// </summary>
        public bool HasQuota { get; set; }
    }
}

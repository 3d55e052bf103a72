/*
 * Pages CategoryModel rows for one parent, with its flags and an optional quota and frequency. It
 * declares Sort, typed as CategoryColumns, and Direction itself, because the one-parameter base it
 * extends has no sort fields.
 */
using System;
using Requests.Infrastructure.Models.Enums;

namespace Requests.API.Application.Models
{
    public class SubcategoryPagingModel : PagingModel<CategoryModel>
    {
        public Guid? ParentId { get; set; }
        public string Parent { get; set; }
        public bool IsAnonymous { get; set; }
        public bool IsConfidential { get; set; }
        public bool HasCategoryQuota { get; set; }
        public int? Quota { get; set; }
        public QuotaFrequency? Frequency { get; set; }

        public CategoryColumns Sort { get; set; }
        public SortDirection Direction { get; set; }
    }
}

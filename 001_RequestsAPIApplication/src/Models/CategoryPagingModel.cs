/*
 * Pages CategoryModel rows sortable by ManageCategoriesColumns, and adds an optional parent and an
 * IsAnonymous flag.
 */
using System;

namespace Requests.API.Application.Models
{
    public class CategoryPagingModel : PagingModel<CategoryModel, ManageCategoriesColumns>
    {
        public Guid? ParentId { get; set; }
        public string Parent { get; set; }
        public bool IsAnonymous { get; set; }
    }
}

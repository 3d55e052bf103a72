/*
 * Extends the generic paging result of RequestModel rows with the category those rows belong to
 * and that category's optional parent.
 */
using System;

namespace Requests.API.Application.Models
{
    public class CategorizedPagingModel : PagingModel<RequestModel>
    {
        public Guid CategoryId { get; set; }
        public string Category { get; set; }
        public Guid? ParentId { get; set; }
        public string Parent { get; set; }
    }
}

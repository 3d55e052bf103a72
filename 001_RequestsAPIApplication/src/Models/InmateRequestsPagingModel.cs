/*
 * Pages RequestModel rows sortable by InmateRequestsColumns for one category and its optional
 * parent, and carries an IsExceededQuota flag alongside the results.
 */
using System;

namespace Requests.API.Application.Models
{
    public class InmateRequestsPagingModel : PagingModel<RequestModel, InmateRequestsColumns>
    {
        public Guid CategoryId { get; set; }
        public string Category { get; set; }
        public Guid? ParentId { get; set; }
        public string Parent { get; set; }
        public bool IsExceededQuota { get; set; }
    }
}

/*
 * Holds a sequence of request query models together with a separate integer total count.
 */
using System.Collections.Generic;

namespace Requests.Infrastructure.Models
{
    public class PaginatedRequestResult
    {
        public IEnumerable<RequestQueryModel> Items { get; set; }
        public int TotalCount { get; set; }
    }
}

/*
 * A request status; IsClosed marks closing statuses, and the collections hold the requests and
 * status changes that use it.
 */
using System;
using System.Collections.Generic;

namespace Requests.Infrastructure.Entities
{
    public class Status
    {
        public Guid StatusId { get; set; }
        public string Name { get; set; }
        public bool IsClosed { get; set; }
        public ICollection<Request> Requests { get; set; }
        public ICollection<StatusChange> StatusChanges { get; set; }
    }
}

/*
 * One entry in a request's status history: the status set, an optional comment, and when and by
 * whom it was set.
 */
using System;

namespace Requests.Infrastructure.Entities
{
    public class StatusChange
    {
        public Guid StatusChangeId { get; set; }
        public Guid RequestId { get; set; }
        public Request Request { get; set; }
        public Guid StatusId { get; set; }
        public Status Status { get; set; }
        public string StatusComment { get; set; }
        public DateTime CreatedDate { get; set; }
        public Guid? CreatedBy { get; set; }
    }
}

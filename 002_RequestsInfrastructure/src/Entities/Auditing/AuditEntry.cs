/*
 * An audit record with only an id and a time it was issued.
 */
using System;

namespace Requests.Infrastructure.Entities.Auditing
{
    public class AuditEntry
    {
        public Guid Id { get; set; }
        public DateTime IssuedTime { get; set; }
    }
}

using System;
using Requests.Infrastructure.Abstractions;

namespace Requests.Infrastructure.Entities
{
    /// <summary>
    /// The submission window of one weekday (AccessTime) at one location.
    /// </summary>
    public class AccessTimeLocation : IdentifiableEntity<Guid>
    {
        public int AccessTimeId { get; set; }
        public AccessTime AccessTime { get; set; }
        public Guid LocationId { get; set; }
        public DateTime? OpenSubmissionTime { get; set; }
        public DateTime? CloseSubmissionTime { get; set; }
        public bool IsClosedAllDay { get; set; }
    }
}

/*
 * Maps each RequestStatus name to a fixed Guid status id, and lists which of those ids count as
 * open.
 */
using System;
using System.Collections.Generic;

namespace Requests.Infrastructure.Entities
{
    /// <summary>
    /// Ids of the seeded statuses (SeedData/Statuses.json); the API's RequestFilter uses the same
    /// ids.
    /// </summary>
    public static class StatusHelper
    {
        /// <summary>
        /// These enum values serve only as lookup keys; the Guids below, not the ordinals, identify
        /// statuses.
        /// </summary>
        public enum RequestStatus
        {
            New,
            InProgress,
            Closed,
            Cancelled,
            Approved,
            Rejected
        }

        /// <summary>
        /// Each id repeats one hex digit, 1 for New through 6 for Rejected, followed by zeros; an
        /// edit here must also be made in the seed data.
        /// </summary>
        public static readonly Dictionary<RequestStatus, Guid> StatusIdDict = new Dictionary<RequestStatus, Guid>
        {
            [RequestStatus.New] = new Guid("11111111-0000-0000-0000-000000000000"),
            [RequestStatus.InProgress] = new Guid("22222222-0000-0000-0000-000000000000"),
            [RequestStatus.Closed] = new Guid("33333333-0000-0000-0000-000000000000"),
            [RequestStatus.Cancelled] = new Guid("44444444-0000-0000-0000-000000000000"),
            [RequestStatus.Approved] = new Guid("55555555-0000-0000-0000-000000000000"),
            [RequestStatus.Rejected] = new Guid("66666666-0000-0000-0000-000000000000")
        };

        /// <summary>
        /// Only New and InProgress count as open. This list is built from StatusIdDict, so it must
        /// stay declared after it, because static initializers run in text order.
        /// </summary>
        public static readonly List<Guid> OpenStatusIds = new List<Guid>
        {
            StatusIdDict[RequestStatus.New],
            StatusIdDict[RequestStatus.InProgress]
        };
    }
}

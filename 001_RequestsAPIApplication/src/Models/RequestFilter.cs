/*
 * Maps a request filter choice to the list of status ids it covers. The six status ids are fixed
 * Guids held in private static fields. GetStatusId builds a new list on each call, so a caller can
 * change the result without affecting other calls.
 */
using System;
using System.Collections.Generic;

namespace Requests.API.Application.Models
{
    public class RequestFilter
    {
        /// <summary>
        /// Several of these choices share statuses, so they overlap rather than partition requests.
        /// </summary>
        public enum ERequestFilter
        {
            New,
            InProgress,
            Closed,
            Cancelled,
            All,
            AllActive,
            Upcoming,
            Forwarded
        }

        private static Guid NEW_STATUS = new Guid("11111111-0000-0000-0000-000000000000");
        private static Guid IN_PROGRESS_STATUS = new Guid("22222222-0000-0000-0000-000000000000");
        private static Guid CLOSED_STATUS = new Guid("33333333-0000-0000-0000-000000000000");
        private static Guid CANCELLED_STATUS = new Guid("44444444-0000-0000-0000-000000000000");
        private static Guid APPROVED_STATUS = new Guid("55555555-0000-0000-0000-000000000000");
        private static Guid REJECTED_STATUS = new Guid("66666666-0000-0000-0000-000000000000");
        public static List<Guid> GetStatusId(ERequestFilter filter)
        {
            switch (filter)
            {
                case ERequestFilter.New:
                    return new List<Guid> { NEW_STATUS };
                case ERequestFilter.InProgress:
                    return new List<Guid> { IN_PROGRESS_STATUS };
                case ERequestFilter.Closed:
                    // Closed also takes in the approved and rejected statuses, so all three count
                    // as closed here.
                    return new List<Guid> { CLOSED_STATUS, APPROVED_STATUS, REJECTED_STATUS };
                case ERequestFilter.Cancelled:
                    return new List<Guid> { CANCELLED_STATUS };
                case ERequestFilter.AllActive:
                    return new List<Guid> { NEW_STATUS, IN_PROGRESS_STATUS };
                case ERequestFilter.All:
                    return new List<Guid> { NEW_STATUS, IN_PROGRESS_STATUS, CANCELLED_STATUS, CLOSED_STATUS, APPROVED_STATUS, REJECTED_STATUS };
                // Upcoming returns the same two statuses as AllActive: new and in progress.
                case ERequestFilter.Upcoming:
                    return new List<Guid> { NEW_STATUS, IN_PROGRESS_STATUS };
                case ERequestFilter.Forwarded:
                    // Forwarded covers every status except cancelled.
                    return new List<Guid> { NEW_STATUS, IN_PROGRESS_STATUS, CLOSED_STATUS, APPROVED_STATUS, REJECTED_STATUS };
                // A value outside the enum, such as (ERequestFilter)99, lands here and gets an
                // empty list instead of an exception.
                default:
                    return new List<Guid>();
            }
        }
    }
}

/*
 * Carries one access time setting by integer id: optional open and close times and a
 * closed-all-day flag.
 */
using System;

namespace Requests.API.Application.Models
{
    public class SaveAccessTimeModel
    {
        public int AccessTimeId { get; set; }
        public DateTime? OpenSubmissionTime { get; set; }
        public DateTime? CloseSubmissionTime { get; set; }
        public bool IsClosedAllDay { get; set; }
    }
}

/*
 * Shapes for submission windows: one weekday's window, and a location with its windows, which
 * AccessTimeService lists in AccessTimeId order.
 */
using System;
using System.Collections.Generic;

namespace Requests.API.Application.Models
{
    public class AccessTimeModel
    {
        /// <summary>
        /// The weekday as a DayOfWeek number, 0 for Sunday to 6 for Saturday; AccessTimeService
        /// compares it with (int)DateTime.Now.DayOfWeek.
        /// </summary>
        public int AccessTimeId { get; set; }
        public Guid LocationId { get; set; }
        public string Name { get; set; }
        public DateTime? OpenSubmissionTime { get; set; }
        public DateTime? CloseSubmissionTime { get; set; }
        public bool IsClosedAllDay { get; set; }
    }

    public class AccessTimeLocationModel
    {
        public Guid LocationId { get; set; }
        public IEnumerable<AccessTimeModel> AccessTimes { get; set; }
    }
}

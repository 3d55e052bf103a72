/*
 * Represents one timeline entry: when it happened, who did it and an ActionType. Optional detail
 * comes through a status change, a workflow note and step, a group name, an activity log id or a
 * response id, and any of these may be null.
 */
using System;
using Requests.API.Application.Models.Users;

namespace Requests.API.Application.Models
{
    public class TimelineModel
    {
        public DateTime CreatedDate { get; set; }
        public UserModel CreatedBy { get; set; }
        public ActionType Action { get; set; }

        public StatusChangeModel StatusChangeModel { get; set; }
        public WorkFlowModel WorkFlowModel { get; set; }
        public string AssignedToGroupName { get; set; }
        public Guid? ActivityLogId { get; set; }

        public Guid? ResponseId { get; set; }
    }

    public class WorkFlowModel
    {
        public string StaffNoteBody { get; set; }
        public int? Step { get; set; }
    }
}

/*
 * One logged action on a request by CreatedBy; the nullable assignment fields hold an assignee,
 * its type and a note.
 */
using System;

namespace Requests.Infrastructure.Entities
{
    public class ActivityLog
    {
        public Guid Id { get; set; }
        public Guid RequestId { get; set; }
        public DateTime CreatedDate { get; set; }
        public Guid CreatedBy { get; set; }
        public ActivitiesAsEnum Action { get; set; }
        public Guid? AssignedToId { get; set; }
        public AssignTypeEnum? AssignedToType { get; set; }
        public string AssignNote { get; set; }
    }
}

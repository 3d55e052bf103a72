using System;
using Requests.Infrastructure.Models.Enums;

namespace Requests.Infrastructure.Entities
{
    /// <summary>
    /// A request's copy of one workflow step and the group's answer to it.
    /// </summary>
    public class WorkflowResponse
    {
        public Guid Id { get; set; }
        public Guid RequestId { get; set; }
        public Request Request { get; set; }
        public Guid GroupId { get; set; }
        public int Step { get; set; }
        public DateTime CreatedDate { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime? RespondedAt { get; set; }
        public Guid? RespondedBy { get; set; }
        public string StaffNote { get; set; }
        public WorkflowStatus Status { get; set; }
    }
}

/*
 * Entity for a submitted request: it belongs to one Category and has one CurrentStatus. Its
 * collections carry field answers, responses, status history, workflow step responses, activity
 * entries and attachments.
 */
using System;
using System.Collections.Generic;

namespace Requests.Infrastructure.Entities
{
    public class Request
    {
        public Guid RequestId { get; set; }
        public int FriendlyId { get; set; }
        public string Body { get; set; }
        public Guid? LocationId { get; set; }
        public DateTime CreatedDate { get; set; }
        /// <summary>
        /// CreatedBy is nullable and the creator's name is stored next to it; AssignedTo and
        /// AssignedToName follow the same pattern.
        /// </summary>
        public Guid? CreatedBy { get; set; }
        public string CreatedByName { get; set; }
        public Guid? ModifiedBy { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public bool IsDeleted { get; set; }
        public Guid? DeletedBy { get; set; }
        public DateTime? DeletedDate { get; set; }
        public Guid CategoryId { get; set; }
        public Category Category { get; set; }
        /// <summary>
        /// IsAnonymous and IsConfidential are stored on the request as well as on its Category.
        /// </summary>
        public bool IsAnonymous { get; set; }
        public bool IsConfidential { get; set; }
        public Guid? AssignedTo { get; set; }
        public string AssignedToName { get; set; }
        public DateTime? AssignedDateTime { get; set; }
        public Guid? DistributionGroupIdAssignedTo { get; set; }
        public Guid CurrentStatusId { get; set; }
        public Status CurrentStatus { get; set; }
        /// <summary>
        /// A single FileId and FileName sit next to the RequestAttachments collection.
        /// </summary>
        public Guid? FileId { get; set; }
        public string FileName { get; set; }
        public bool IsWorkflowBroken { get; set; }
        public ICollection<AdditionalFieldSubmission> Submissions { get; set; }
        public ICollection<Response> Responses { get; set; }
        public ICollection<StatusChange> StatusHistory { get; set; }
        public ICollection<WorkflowResponse> WorkflowResponses { get; set; }
        public ICollection<ActivityLog> Activities { get; set; }
        public ICollection<RequestAttachment> RequestAttachments { get; set; }
    }
}

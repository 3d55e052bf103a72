/*
 * Flat read model for one request, holding its identifiers, body, creator and assignee ids with
 * display names, category and parent category, current status and closed flag, and nested
 * responses, status entries, workflows and activity logs.
 */
using System;
using System.Collections.Generic;
using Requests.Infrastructure.Entities;

namespace Requests.Infrastructure.Models
{
    public class RequestQueryModel
    {
        public Guid RequestId { get; set; }
        public int FriendlyId { get; set; }
        public string Body { get; set; }
        public Guid? LocationId { get; set; }
        public Guid? CreatedBy { get; set; }
        public string CreatedByName { get; set; }
        public Guid? ModifiedBy { get; set; }
        public Guid? AssignedTo { get; set; }
        public string AssignedToName { get; set; }
        public Guid? DistributionGroupIdAssignedTo { get; set; }
        public bool HasWorkflow { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public Guid CategoryId { get; set; }
        public bool IsAnonymous { get; set; }
        public bool IsConfidential { get; set; }
        public Guid? ParentCategoryId { get; set; }
        public string CategoryName { get; set; }
        public string ParentCategoryName { get; set; }
        public string StatusName { get; set; }
        public Guid StatusId { get; set; }
        public bool IsClosed { get; set; }
        /// <summary>
        /// Nullable, so null means no deadline value was set.
        /// </summary>
        public int? ProcessingDeadline { get; set; }
        /// <summary>
        /// Responses and Statuses have no initializer and stay null until assigned.
        /// </summary>
        public IEnumerable<RequestResponseQueryModel> Responses { get; set; }
        public IEnumerable<RequestStatusQueryModel> Statuses { get; set; }
        /// <summary>
        /// Workflows and ActivityLogs start as empty lists, so callers can add items without a null
        /// check.
        /// </summary>
        public List<WorkflowResponse> Workflows { get; set; } = new List<WorkflowResponse>();
        public List<ActivityLog> ActivityLogs { get; set; } = new List<ActivityLog>();
    }
}

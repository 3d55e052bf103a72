/*
 * Defines the full view of a request and its parts. RequestModel gathers status, category,
 * assignment, workflow, deadline and file data, and links to SubmissionModel answers,
 * ResponseModel replies, ResponseWorkflowModel steps and staff notes. SubmissionModel can nest
 * another SubmissionModel through LogicBranch. WorkflowVisibilityResult and
 * DistGroupVisibilityResult each hold included and excluded id lists that start empty.
 */
using System;
using System.Collections.Generic;
using Requests.API.Application.Models.Users;
using Requests.Infrastructure.Models.Enums;

namespace Requests.API.Application.Models
{
    public class RequestModel
    {
        public Guid RequestId { get; set; }
        /// <summary>
        /// FriendlyId is an integer id carried beside the Guid RequestId; they are independent
        /// fields, and nothing here keeps them in step.
        /// </summary>
        public int FriendlyId { get; set; }

        public string Body { get; set; }
        public string LocationName { get; set; }
        public DateTime CreatedDate { get; set; }
        public UserModel CreatedBy { get; set; }
        public UserModel ModifiedBy { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public Guid StatusId { get; set; }
        public string Status { get; set; }
        public Guid CategoryId { get; set; }
        public string Category { get; set; }
        public bool IsCloneCategory { get; set; }
        public bool IsAnonymous { get; set; }
        public bool IsConfidential { get; set; }
        /// <summary>
        /// Assignment shows up in several forms: a person, a group name, a workflow group id and
        /// name, and distribution group ids. IsAssignedToNull and IsAssignedToPersonNull are stored
        /// flags, not computed from these fields.
        /// </summary>
        public UserModel AssignedTo { get; set; }
        public string AssignedToGroupName { get; set; }
        public Guid? WorkflowAssignedTo { get; set; }
        public string WorkflowAssignedToName { get; set; }
        public bool HasWorkflow { get; set; }
        public Guid? ParentCategoryId { get; set; }
        public string ParentCategory { get; set; }
        /// <summary>
        /// The deadline numbers are nullable ints, while HasProcessingDeadline and
        /// ProcessingDeadlineStatus always hold a value.
        /// </summary>
        public bool HasProcessingDeadline { get; set; }
        public int? ProcessingDeadline { get; set; }
        public int? ProcessingTimeRemain { get; set; }
        public int? ProcessingTime { get; set; }
        public EProcessingDeadlineStatus ProcessingDeadlineStatus { get; set; }
        /// <summary>
        /// None of the child collections is initialised, so each may be null.
        /// </summary>
        public IEnumerable<SubmissionModel> Submissions { get; set; }
        public IEnumerable<ResponseModel> Responses { get; set; }
        public List<ResponseWorkflowModel> ResponseWorkflows { get; set; }
        public List<RequestAttachmentModel> RequestAttachments { get; set; }
        public List<StaffAssignNotesModel> StaffAssignNotes { get; set; }
        public bool IsBelongToCurrentGroup { get; set; }
        public Guid? FileId { get; set; }
        public string FileName { get; set; }
        public string Extension { get; set; }
        public bool IsClosed { get; set; }
        public bool HasUpdated { get; set; }
        public Guid? LocationId { get; set; }
        public bool IsAssignedToNull { get; set; }
        public bool IsAssignedToPersonNull { get; set; }
        public bool IsWorkflowBroken { get; set; }
        public bool CanEdit { get; set; }
        public Guid? DistGroupIdAssignedTo { get; set; }
        public Guid? LastDistGroupAssignedTo { get; set; }
    }

    public class SubmissionModel
    {
        public Guid AdditionalId { get; set; }
        public string FieldName { get; set; }
        public FieldType AdditionalFieldType { get; set; }
        public string Answer { get; set; }
        public bool IsLogicBranch { get; set; }
        /// <summary>
        /// ParentAdditionalFieldId is a non-nullable Guid, so a submission with no parent field
        /// reads as Guid.Empty.
        /// </summary>
        public Guid ParentAdditionalFieldId { get; set; }
        /// <summary>
        /// LogicBranch can hold another SubmissionModel with its own LogicBranch, so code that
        /// walks the chain must stop at null.
        /// </summary>
        public SubmissionModel LogicBranch { get; set; }
    }

    public class GroupRequestModel
    {
        public Guid RequestId { get; set; }
        public Guid WorkflowGroupId { get; set; }
        public string WorkflowGroupName { get; set; }
    }

    public class ResponseWorkflowModel
    {
        public Guid ResponseWorkflowId { get; set; }
        public int Step { get; set; }
        public Guid GroupId { get; set; }
        public string GroupName { get; set; }
        public WorkflowStatus Status { get; set; }
        public string StaffNote { get; set; }
        public DateTime? RespondedDate { get; set; }
        public Guid? RespondedBy { get; set; }
        /// <summary>
        /// MaxStep is stored on each step row next to that row's own Step, and IsCurrentStep is
        /// likewise a stored flag, not computed from the two.
        /// </summary>
        public int MaxStep { get; set; }
        public string RespondedDisplayName { get; set; }
        public bool IsCurrentStep { get; set; }
    }

    public class RequestAttachmentModel
    {
        public Guid FileId { get; set; }
        public string FileName { get; set; }
        public string Extension { get; set; }
    }

    public class WorkflowVisibilityResult
    {
        /// <summary>
        /// Both lists start empty, so ids can be added without a null check.
        /// </summary>
        public List<Guid> ExcludedIdsDueToWorkflow { get; set; } = new List<Guid>();
        public List<Guid> IncludedIdsDueToWorkflow { get; set; } = new List<Guid>();
    }

    public class DistGroupVisibilityResult
    {
        public List<Guid> ExcludedIdsDueToDistGroup { get; set; } = new List<Guid>();
        public List<Guid> IncludedIdsDueToDistGroup { get; set; } = new List<Guid>();
    }
}

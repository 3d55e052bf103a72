/*
 * Describes a subcategory in full: its targeting by locations, groups and users, its quota,
 * processing deadline, attachment and help settings, its additional fields and its numbered
 * workflow steps. SubcategoryValidateModel reports the deleted and expired flags. CategoryWorkflow
 * is one step that names its group.
 */
using System;
using System.Collections.Generic;
using Requests.API.Application.Models.Enums;
using Requests.Infrastructure.Models.Enums;

namespace Requests.API.Application.Models
{
    public class SubcategoryDetailsModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public SubcategoryStatus Status { get; set; }
        /// <summary>
        /// Each id list has a matching string list, but nothing here ties their lengths or their
        /// order together.
        /// </summary>
        public List<Guid> LocationIds { get; set; }
        public List<string> LocationStrings { get; set; }
        public List<Guid> GroupIds { get; set; }
        public List<string> GroupStrings { get; set; }
        public List<Guid> UserIds { get; set; }
        public List<string> UserStrings { get; set; }
        public DateTime? ExpiryDate { get; set; }
        public DateTime CreatedOn { get; set; }
        public Guid ParentId { get; set; }
        public string CreatedBy { get; set; }
        /// <summary>
        /// IsSelectedAllInmate is a separate flag from UserIds, so both need to be read together.
        /// </summary>
        public bool IsSelectedAllInmate { get; set; }
        /// <summary>
        /// Quota and Frequency are both nullable and are set independently of each other.
        /// </summary>
        public int? Quota { get; set; }
        public QuotaFrequency? Frequency { get; set; }
        public int? ProcessingDeadline { get; set; }
        public bool EnableAttachment { get; set; }
        public string HelpfulInformation { get; set; }
        public List<AdditionalFieldModel> AdditionalFields { get; set; }
        public List<CategoryWorkflow> CategoryWorkflows { get; set; }
    }

    public class SubcategoryValidateModel
    {
        public bool IsDeleted { get; set; }
        public bool IsExpiry { get; set; }
    }

    public class CategoryWorkflow
    {
        public int Step { get; set; }
        public Guid WorkflowId { get; set; }
        public Guid GroupId { get; set; }
        public string GroupName { get; set; }
    }
}

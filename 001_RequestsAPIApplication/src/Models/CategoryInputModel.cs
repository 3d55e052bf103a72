/*
 * Input for a category or subcategory. It carries the name, the parent, anonymity, confidentiality
 * and attachment flags, an expiry date, a quota with its frequency, a processing deadline and
 * helpful text. It also holds the additional fields, the locations, groups and users it is set
 * for, and its workflows.
 */
using System;
using System.Collections.Generic;
using Requests.Infrastructure.Models.Enums;

namespace Requests.API.Application.Models
{
    public class CategoryInputModel
    {
        public string Name { get; set; }
        public Guid? ParentId { get; set; }
        public bool IsSelectedAllInmate { get; set; }
        public bool IsAnonymous { get; set; }
        public bool IsConfidential { get; set; }
        public bool EnableAttachment { get; set; }
        public DateTime? ExpiryDate { get; set; }
        public int? Quota { get; set; }
        public QuotaFrequency? Frequency { get; set; }
        public int? ProcessingDeadline { get; set; }
        public string HelpfulInformation { get; set; }
        public List<AdditionalFieldModel> AdditionalFields { get; set; }
        public List<Guid> LocationIds { get; set; }
        public List<Guid> GroupIds { get; set; }
        public List<Guid> UserIds { get; set; }
        public List<CategoryWorkflow> WorkflowModels { get; set; }
    }
}

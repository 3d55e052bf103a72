/*
 * Input for a new request: the chosen category and subcategory, its text, anonymity and
 * response-confidentiality flags, values for additional fields, and attachments.
 */
using System;
using System.Collections.Generic;

namespace Requests.API.Application.Models
{
    public class CreateRequestModel
    {
        public Guid SelectedCategory { get; set; }
        public Guid SelectedSubCategory { get; set; }
        public string Content { get; set; }
        public string Attachment { get; set; }
        public bool IsAnonymous { get; set; }
        public bool IsResponseConfidential { get; set; }
        public List<RequestFieldModel> Fields { get; set; }
        public List<RequestAttachmentModel> RequestAttachments { get; set; }
    }

    public class RequestFieldModel
    {
        /// <summary>
        /// Id of the additional field this value answers; the field's label is sent along with it.
        /// </summary>
        public Guid AdditionalFieldId { get; set; }
        public string FieldLabel { get; set; }
        public string FieldValue { get; set; }
    }
}

/*
 * A file attached to a request, given by file id, name and extension, and keyed by its own id.
 */
using System;

namespace Requests.Infrastructure.Entities
{
    public class RequestAttachment
    {
        public Guid RequestAttachmentId { get; set; }
        public Guid RequestId { get; set; }
        public Guid FileId { get; set; }
        public string FileName { get; set; }
        public string Extension { get; set; }
    }
}

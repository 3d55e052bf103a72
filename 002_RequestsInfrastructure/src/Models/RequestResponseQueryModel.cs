/*
 * Read model for one response on a request, with its body, creator, and optional modifier id and
 * timestamp.
 */
using System;

namespace Requests.Infrastructure.Models
{
    public class RequestResponseQueryModel
    {
        public Guid ResponseId { get; set; }
        public DateTime CreatedDate { get; set; }
        public Guid? ModifiedBy { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public Guid? CreatedBy { get; set; }
        public string Body { get; set; }
    }
}

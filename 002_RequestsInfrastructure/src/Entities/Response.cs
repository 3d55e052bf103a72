/*
 * A reply to a request: ResponseBody plus a separate StaffNote, with creation, edit and deletion
 * each recorded on the row by user and time.
 */
using System;

namespace Requests.Infrastructure.Entities
{
    public class Response
    {
        public Guid ResponseId { get; set; }
        public Guid RequestId { get; set; }
        public Request Request { get; set; }
        public string ResponseBody { get; set; }
        public string StaffNote { get; set; }
        public DateTime CreatedDate { get; set; }
        public Guid? CreatedBy { get; set; }
        public Guid? ModifiedBy { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public bool IsDeleted { get; set; }
        public Guid? DeletedBy { get; set; }
        public DateTime? DeletedDate { get; set; }
    }
}

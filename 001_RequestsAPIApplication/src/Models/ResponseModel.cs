/*
 * Describes staff replies. CreateResponseModel holds the request id, reply body and staff note,
 * and ResponseModel extends it with the stored id, creation data and modification fields.
 * StaffResponseWorkflowModel pairs a workflow id with a note and a reply body.
 */
using System;
using Requests.API.Application.Models.Users;

namespace Requests.API.Application.Models
{
    public class ResponseModel : CreateResponseModel
    {
        public Guid ResponseId { get; set; }
        public DateTime CreatedDate { get; set; }
        public UserModel CreatedBy { get; set; }
        public Guid? ModifiedBy { get; set; }
        public DateTime? ModifiedDate { get; set; }
    }

    public class CreateResponseModel
    {
        public Guid RequestId { get; set; }
        public string ResponseBody { get; set; }
        public string StaffNote { get; set; }
    }

    public class StaffResponseWorkflowModel
    {
        public Guid WorkflowId { get; set; }
        public string StaffNote { get; set; }
        public string ResponseBody { get; set; }
    }
}

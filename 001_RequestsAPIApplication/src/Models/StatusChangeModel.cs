/*
 * StatusChangeModel is one status history entry for a request, holding the status id and name, a
 * comment, the user and the time. StatusModel describes a status by id and name, and says whether
 * it is closed.
 */
using System;
using Requests.API.Application.Models.Users;

namespace Requests.API.Application.Models
{
    public class StatusChangeModel
    {
        public Guid StatusChangeId { get; set; }
        public Guid StatusId { get; set; }
        public Guid RequestId { get; set; }
        public UserModel CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public string StatusName { get; set; }
        public string StatusComment { get; set; }
    }

    public class StatusModel
    {
        public Guid StatusId { get; set; }
        public string Name { get; set; }
        public bool IsClosed { get; set; }
    }
}

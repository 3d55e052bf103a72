/*
 * Input for assigning a request: the assignment type, the id to assign to, and a note.
 */
using System;
using Requests.Infrastructure.Entities;

namespace Requests.API.Application.Models
{
    public class AssignRequestModel
    {
        public AssignTypeEnum AssignType { get; set; }
        public Guid AssignToId { get; set; }
        public string Note { get; set; }
    }
}

/*
 * Records a staff note on a request with an optional assignee and an AssignTypeEnum kind, plus the
 * creator's id, the time and display names.
 */
using System;
using Requests.Infrastructure.Entities;

namespace Requests.API.Application.Models
{
    public class StaffAssignNotesModel
    {
        public Guid Id { get; set; }

        public Guid RequestId { get; set; }

        public string Note { get; set; }

        public Guid? AssignTo { get; set; }

        public AssignTypeEnum? AssignToType { get; set; }

        public DateTime CreatedDate { get; set; }

        public Guid CreatedBy { get; set; }

        public string CreatedByDisplayName { get; set; }

        public string AssignToDisplayName { get; set; }

    }
}

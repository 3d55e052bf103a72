/*
 * Describes a group by id, name and GroupType, along with its user ids; Users is not initialised
 * and may be null.
 */
using System;
using System.Collections.Generic;
using Requests.API.Application.Models.Enums;

namespace Requests.API.Application.Models
{
    public class GroupDto
    {
        public Guid GroupId { get; set; }
        public string Name { get; set; }
        public GroupType Type { get; set; }
        public List<Guid> Users { get; set; }
    }
}

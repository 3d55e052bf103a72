/*
 * Holds one named group and the ids of its member users; UserIds is not initialised, so it may be
 * null.
 */
using System;
using System.Collections.Generic;

namespace Requests.API.Application.Models
{
    public class DistributionGroup
    {
        public Guid GroupId { get; set; }
        public string GroupName { get; set; }
        public List<Guid> UserIds { get; set; }
    }
}

/*
 * Describes a user by id, location and display name, together with their groups as id-name pairs
 * and their distribution groups, which also list integer module ids.
 */
using System;
using System.Collections.Generic;

namespace Requests.API.Application.Models
{
    public class UserDetails
    {
        public Guid UserId { get; set; }
        public Guid LocationId { get; set; }
        public IEnumerable<IdAndName> Groups { get; set; }
        public IEnumerable<IdNameAndModuleIds> DistGroups { get; set; }
        public string DisplayName { get; set; }
    }

    public class IdAndName
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class IdNameAndModuleIds
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public List<int> ModuleIds { get; set; }
    }
}

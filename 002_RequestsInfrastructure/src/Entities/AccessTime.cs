/*
 * An entity with an int key from IdentifiableEntity, a name and its related AccessTimeLocation
 * records.
 */
using Requests.Infrastructure.Abstractions;
using System.Collections.Generic;

namespace Requests.Infrastructure.Entities
{
    public class AccessTime : IdentifiableEntity<int>
    {
        public string Name { get; set; }
        public virtual ICollection<AccessTimeLocation> Locations { get; set; }
    }
}

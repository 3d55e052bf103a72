/*
 * Defines location shapes. LocationModel is a tree node that nests its children and points to a
 * LocationTypeModel, which has its own level and optional parent. TopLocationModel and
 * LocationLevelModel are flat id-and-name views, and LocationLevelModel also carries a parent and
 * a level. RequestLocationModel ties an inmate to a location.
 */
using Requests.API.Application.Models;
using System;
using System.Collections.Generic;

namespace Requests.API.Application.Models
{
    public class LocationModel
    {
        public Guid LocationId { get; set; }
        public string Name { get; set; }
        public string OrderableName { get; set; }
        public string Description { get; set; }
        public Guid? ParentId { get; set; }
        public Guid UserId { get; set; }        
        public LocationTypeModel LocationType { get; set; }
        /// <summary>
        /// Children holds nested LocationModel nodes, so a whole subtree can travel in one object;
        /// it is not initialised and may be null.
        /// </summary>
        public ICollection<LocationModel> Children { get; set; }
    }

    public class LocationTypeModel
    {
        public Guid? LocationTypeId { get; set; }
        public string Name { get; set; }
        public Guid? ParentId { get; set; }
        public int Level { get; set; }
    }

    public class TopLocationModel
    {
        public Guid LocationId { get; set; }
        public string LocationName { get; set; }
    }

    public class RequestLocationModel
    {
        public Guid InmateId { get; set; }
        public Guid LocationId { get; set; }
        public int LowerLevel { get; set; }
        public string InmateDisplayName { get; set; }
    }

    public class LocationLevelModel
    {
        public Guid LocationId { get; set; }
        public Guid? ParentId { get; set; }
        public string Name { get; set; }
        public int Level { get; set; }
    }
}

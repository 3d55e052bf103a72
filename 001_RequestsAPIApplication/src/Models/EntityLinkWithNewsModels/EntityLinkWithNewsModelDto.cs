/*
 * Names one entity by id and name, together with a list of group ids; that list starts out null.
 */
using System;
using System.Collections.Generic;

namespace Requests.API.Application.Models.EntityLinkWithNewsModels
{
    public class EntityLinkWithNewsModelDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public List<Guid> GroupIds { get; set; }
    }
}

/*
 * Pairs one user id with a list of location ids.
 */
using System;
using System.Collections.Generic;

namespace Requests.API.Application.Models
{
    public class UserLocationDto
    {
        public Guid UserId { get; set; }
        public List<Guid> LocationIds { get; set; }
    }
}

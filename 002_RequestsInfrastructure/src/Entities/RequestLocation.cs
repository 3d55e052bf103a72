/*
 * Link row pairing a request with a location id, under its own Id.
 */
using System;

namespace Requests.Infrastructure.Entities
{
    public class RequestLocation
    {
        public Guid Id { get; set; }
        public Guid RequestId { get; set; }
        public Guid LocationId { get; set; }
    }
}

/*
 * Link row tying a category to a location, keyed by its own Id.
 */
using System;

namespace Requests.Infrastructure.Entities
{
    public class CategoryInLocation
    {
        public Guid Id { get; set; }
        public Guid CategoryId { get; set; }
        public Category Category { get; set; }
        public Guid LocationId { get; set; }
    }
}

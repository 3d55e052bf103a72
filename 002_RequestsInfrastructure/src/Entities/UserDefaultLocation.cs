using System;

namespace Requests.Infrastructure.Entities
{
    public class UserDefaultLocation
    {
        public Guid Id { get; set; }
        public Guid UserId { get; set; }
        /// <summary>
        /// The user's default location ids, stored as one string.
        /// </summary>
        public string LocationIds { get; set; }
        public bool IsDeleted { get; set; }
    }
}

/*
 * A user's own quota and frequency, both nullable, stored per UserId with a deletion flag.
 */
using System;
using Requests.Infrastructure.Models.Enums;

namespace Requests.Infrastructure.Entities
{
    public class UserRequestQuota
    {
        public Guid Id { get; set; }
        public Guid UserId { get; set; }
        public int? Quota { get; set; }
        public QuotaFrequency? Frequency { get; set; }
        public bool IsDeleted { get; set; }
    }
}

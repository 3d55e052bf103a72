/*
 * UserRequestQuotaModel extends UserModel with an id, an optional quota and frequency, names, an
 * active flag and a unique id. UpdateRequestQuotaModel carries only a user id and the new quota
 * settings, both of which are nullable.
 */
using System;
using Requests.API.Application.Models.Users;
using Requests.Infrastructure.Models.Enums;

namespace Requests.API.Application.Models
{
    public class UserRequestQuotaModel : UserModel
    {
        public Guid Id { get; set; }
        public int? Quota { get; set; }
        public QuotaFrequency? Frequency { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public bool IsActive { get; set; }
        public string UniqueId { get; set; }
    }

    public class UpdateRequestQuotaModel
    {
        public Guid UserId { get; set; }
        public int? Quota { get; set; }
        public QuotaFrequency? Frequency { get; set; }
    }
}

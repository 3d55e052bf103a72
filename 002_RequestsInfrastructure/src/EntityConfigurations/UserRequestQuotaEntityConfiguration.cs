/*
 * Configures UserRequestQuota through BaseEntityConfiguration, requiring UserId and leaving
 * soft-deleted quotas out of every query on the set.
 */
using Requests.Infrastructure.Entities;

namespace Requests.Infrastructure.EntityConfigurations
{
    public class UserRequestQuotaEntityConfiguration : BaseEntityConfiguration<UserRequestQuota>
    {
        public override void Configure()
        {
            HasRequiredField(o => o.UserId);

            builder.HasQueryFilter(o => !o.IsDeleted);
        }
    }
}

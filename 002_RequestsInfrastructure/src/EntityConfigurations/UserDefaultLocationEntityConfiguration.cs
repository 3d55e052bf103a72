/*
 * Configures UserDefaultLocation through BaseEntityConfiguration, marking UserId and LocationIds
 * required and hiding soft-deleted rows.
 */
using Requests.Infrastructure.Entities;

namespace Requests.Infrastructure.EntityConfigurations
{
    public class UserDefaultLocationEntityConfiguration : BaseEntityConfiguration<UserDefaultLocation>
    {
        public override void Configure()
        {
            HasRequiredField(o => o.UserId);
            HasRequiredField(o => o.LocationIds);

            // builder is inherited from BaseEntityConfiguration.
            builder.HasQueryFilter(o => !o.IsDeleted);
        }
    }
}

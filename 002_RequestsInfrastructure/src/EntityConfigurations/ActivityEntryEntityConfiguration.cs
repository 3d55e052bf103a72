/*
 * Maps ActivityLog to the ActivityLogs table with Id as its key, and ties each entry to a Request
 * through RequestId.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Requests.Infrastructure.Encryption;
using Requests.Infrastructure.Entities;

namespace Requests.Infrastructure.EntityConfigurations
{
    public class ActivityEntryEntityConfiguration : IEntityTypeConfiguration<ActivityLog>
    {
        public readonly IEncryptor _encryptor;

        public ActivityEntryEntityConfiguration(IEncryptor encryptor) => _encryptor = encryptor;

        public void Configure(EntityTypeBuilder<ActivityLog> builder)
        {
            // The request queries read this table as dbo.ActivityLogs, AssignNote included, so the
            // note is stored plain.
            builder.ToTable("ActivityLogs", "dbo");

            builder.HasKey(o => o.Id);

            // No navigation is named on the ActivityLog side, so an entry reaches its request only
            // by RequestId, while Request.Activities holds the entries.
            builder.HasOne<Request>().WithMany(x => x.Activities).HasForeignKey(x => x.RequestId);
        }
    }
}

/*
 * Maps StatusChange to requests.StatusChangeHistory, storing StatusComment encrypted and linking
 * each entry to the status it records and the request it belongs to.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Requests.Infrastructure.Encryption;
using Requests.Infrastructure.Entities;

namespace Requests.Infrastructure.EntityConfigurations
{
    public class StatusChangeEntityConfiguration : IEntityTypeConfiguration<StatusChange>
    {
        public readonly IEncryptor _encryptor;

        public StatusChangeEntityConfiguration(IEncryptor encryptor) => _encryptor = encryptor;

        /// <summary>
        /// Unlike Request, this entity sets no soft-delete query filter, so its history rows are
        /// returned even when their request is soft-deleted.
        /// </summary>
        public void Configure(EntityTypeBuilder<StatusChange> builder)
        {
            builder.ToTable("StatusChangeHistory", "requests");

            builder.HasKey(o => o.StatusChangeId);

            builder.Property(p => p.StatusChangeId);

            builder.Property(p => p.StatusComment).Encrypt(_encryptor);

            builder.HasOne(x => x.Status).WithMany(x => x.StatusChanges).HasForeignKey(x => x.StatusId);

            builder.HasOne(x => x.Request).WithMany(x => x.StatusHistory).HasForeignKey(x => x.RequestId);
        }
    }
}

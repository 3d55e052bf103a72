/*
 * Maps audit entries to the AuditLogs table in the dbo schema, with Id as their primary key, when
 * the context applies this configuration while it builds its model.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Requests.Infrastructure.Encryption;
using Requests.Infrastructure.Entities.Auditing;

namespace Requests.Infrastructure.EntityConfigurations
{
    public class AuditEntryEntityConfiguration : IEntityTypeConfiguration<AuditEntry>
    {
        public readonly IEncryptor _encryptor;

        public AuditEntryEntityConfiguration(IEncryptor encryptor) => _encryptor = encryptor;

        public void Configure(EntityTypeBuilder<AuditEntry> builder)
        {
            // The schema is written out here rather than taken from RequestsContext, as the
            // category configurations do.
            builder.ToTable("AuditLogs", "dbo");

            builder.HasKey(o => o.Id);
        }
    }
}

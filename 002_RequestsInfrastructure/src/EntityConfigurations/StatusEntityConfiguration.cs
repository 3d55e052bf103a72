/*
 * Maps Status to the requests.Status table with StatusId as its primary key.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Requests.Infrastructure.Encryption;
using Requests.Infrastructure.Entities;

namespace Requests.Infrastructure.EntityConfigurations
{
    public class StatusEntityConfiguration : IEntityTypeConfiguration<Status>
    {
        public readonly IEncryptor _encryptor;

        public StatusEntityConfiguration(IEncryptor encryptor) => _encryptor = encryptor;

        /// <summary>
        /// Status has no soft-delete filter, and RequestEntityConfiguration makes deleting a status
        /// still referenced as a current status fail through Restrict.
        /// </summary>
        public void Configure(EntityTypeBuilder<Status> builder)
        {
            builder.ToTable("Status", "requests");

            builder.HasKey(o => o.StatusId);

            builder.Property(p => p.StatusId);
        }
    }
}

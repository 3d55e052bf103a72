/*
 * Maps Request to requests.Requests, hides soft-deleted rows, encrypts Body with the injected
 * IEncryptor and links each request to a category and a current status.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Requests.Infrastructure.Encryption;
using Requests.Infrastructure.Entities;

namespace Requests.Infrastructure.EntityConfigurations
{
    public class RequestEntityConfiguration : IEntityTypeConfiguration<Request>
    {
        public readonly IEncryptor _encryptor;

        public RequestEntityConfiguration(IEncryptor encryptor) => _encryptor = encryptor;

        public void Configure(EntityTypeBuilder<Request> builder)
        {
            builder.ToTable("Requests", "requests");

            builder.HasKey(o => o.RequestId);

            builder.HasAlternateKey(k => k.FriendlyId);

            // FriendlyId values come from a hi-lo sequence, so EF Core reserves blocks of ids on
            // the client; HasAlternateKey above makes them unique.
            builder
                .Property(p => p.FriendlyId)
                .UseHiLo("RequestsDBSequenceHiLo", "requests");

            builder.HasQueryFilter(f => !f.IsDeleted);

            builder.Property(p => p.RequestId);

            builder.Property(p => p.Body).Encrypt(_encryptor);

            builder.HasOne(x => x.Category).WithMany(x => x.Requests).HasForeignKey(x => x.CategoryId);

            // Restrict stops a status from being deleted while requests still point to it as their
            // current status.
            builder.HasOne(x => x.CurrentStatus).WithMany(x => x.Requests).HasForeignKey(x => x.CurrentStatusId).OnDelete(DeleteBehavior.Restrict);
        }
    }
}

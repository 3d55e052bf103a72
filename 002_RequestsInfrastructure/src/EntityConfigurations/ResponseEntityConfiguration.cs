/*
 * Maps Response to the requests.Response table, hides soft-deleted rows, stores ResponseBody
 * encrypted and links each response to its request.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Requests.Infrastructure.Encryption;
using Requests.Infrastructure.Entities;

namespace Requests.Infrastructure.EntityConfigurations
{
    public class ResponseEntityConfiguration : IEntityTypeConfiguration<Response>
    {
        public readonly IEncryptor _encryptor;

        public ResponseEntityConfiguration(IEncryptor encryptor) => _encryptor = encryptor;

        public void Configure(EntityTypeBuilder<Response> builder)
        {
            builder.ToTable("Response", "requests");

            builder.HasKey(o => o.ResponseId);

            // Soft-deleted responses are left out of every query, including those loaded through
            // Request.Responses.
            builder.HasQueryFilter(f => !f.IsDeleted);

            builder.Property(p => p.ResponseId);

            builder.Property(p => p.ResponseBody).Encrypt(_encryptor);

            // RequestId is the foreign key joining each response to one request.
            builder.HasOne(x => x.Request).WithMany(x => x.Responses).HasForeignKey(x => x.RequestId);
        }
    }
}

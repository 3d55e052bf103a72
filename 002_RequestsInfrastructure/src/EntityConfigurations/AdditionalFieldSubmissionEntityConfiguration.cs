/*
 * Maps field answers to AdditionalFieldSubmissions in the default schema, with a composite key, an
 * encrypted Answer column, and links to the request and to the field answered; the IEncryptor
 * comes in through the constructor.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Requests.Infrastructure.Encryption;
using Requests.Infrastructure.Entities;

namespace Requests.Infrastructure.EntityConfigurations
{
    public class AdditionalFieldSubmissionEntityConfiguration : IEntityTypeConfiguration<AdditionalFieldSubmission>
    {
        public readonly IEncryptor _encryptor;

        public AdditionalFieldSubmissionEntityConfiguration(IEncryptor encryptor) => _encryptor = encryptor;

        public void Configure(EntityTypeBuilder<AdditionalFieldSubmission> builder)
        {
            builder.ToTable("AdditionalFieldSubmissions", RequestsContext.DEFAULT_SCHEMA);

            // One answer per field of a request.
            builder.HasKey(o => new { o.RequestId, o.AdditionalFieldId });

            // Answers are the inmate's own text, encrypted like the request body.
            builder.Property(p => p.Answer).Encrypt(_encryptor);

            // There is no navigation back to Request, so answers reach their request only through
            // RequestId and its Submissions collection.
            builder.HasOne<Request>().WithMany(x => x.Submissions).HasForeignKey(x => x.RequestId);

            // WithMany() has no collection, so a field does not list its submissions.
            builder.HasOne(x => x.AdditionalFields).WithMany().HasForeignKey(x => x.AdditionalFieldId);
        }
    }
}

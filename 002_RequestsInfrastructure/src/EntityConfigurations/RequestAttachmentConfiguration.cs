/*
 * Maps RequestAttachment to the requests.RequestAttachments table with a generated key, a required
 * file id and name, and length limits on name and extension.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Requests.Infrastructure.Entities;

namespace Requests.Infrastructure.EntityConfigurations
{
    internal class RequestAttachmentConfiguration : IEntityTypeConfiguration<RequestAttachment>
    {
        public void Configure(EntityTypeBuilder<RequestAttachment> builder)
        {
            builder.ToTable("RequestAttachments", "requests");

            builder.HasKey(rf => rf.RequestAttachmentId);

            // The key is assigned by the database on insert, so new attachments are added without
            // setting it.
            builder.Property(rf => rf.RequestAttachmentId).ValueGeneratedOnAdd();

            builder.Property(rf => rf.FileId).IsRequired();

            builder.Property(rf => rf.FileName).IsRequired().HasMaxLength(255);

            builder.Property(rf => rf.Extension).HasMaxLength(20);
        }
    }
}

/*
 * Maps AdditionalField to AdditionalFields in the category schema, tying each field to its
 * subcategory and, for branch fields, to the option that opens it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Requests.Infrastructure.Encryption;
using Requests.Infrastructure.Entities;

namespace Requests.Infrastructure.EntityConfigurations
{
    public class AddtionalFieldEntityConfiguration : IEntityTypeConfiguration<AdditionalField>
    {
        public readonly IEncryptor _encryptor;

        public AddtionalFieldEntityConfiguration(IEncryptor encryptor) => _encryptor = encryptor;

        public void Configure(EntityTypeBuilder<AdditionalField> builder)
        {
            builder.ToTable("AdditionalFields", RequestsContext.CATEGORY_SCHEMA);

            builder.HasKey(o => o.Id);

            // Category.AdditionalFields is filled through CategoryId; the field has no navigation
            // back to its Category.
            builder.HasOne<Category>().WithMany(x => x.AdditionalFields).HasForeignKey(x => x.CategoryId);

            // A logic-branch field belongs to the option that opens it.
            builder.HasOne(x => x.ParentOption).WithOne(x => x.ChildAdditionalField).HasForeignKey<AdditionalField>(x => x.ParentOptionId);
        }
    }
}

/*
 * Maps AdditionalFieldOption to AdditionalFieldOptions in the category schema, keyed by Id, and
 * takes an IEncryptor through its constructor.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Requests.Infrastructure.Encryption;
using Requests.Infrastructure.Entities;

namespace Requests.Infrastructure.EntityConfigurations
{
    public class AdditionalFieldOptionEntityConfiguration : IEntityTypeConfiguration<AdditionalFieldOption>
    {
        public readonly IEncryptor _encryptor;

        public AdditionalFieldOptionEntityConfiguration(IEncryptor encryptor) => _encryptor = encryptor;

        public void Configure(EntityTypeBuilder<AdditionalFieldOption> builder)
        {
            builder.ToTable("AdditionalFieldOptions", RequestsContext.CATEGORY_SCHEMA);

            builder.HasKey(o => o.Id);

            // HasOne<AdditionalField>() has no navigation; it ties each option to its field by
            // AdditionalFieldId and fills that field's AdditionalFieldsOptions collection.
            builder.HasOne<AdditionalField>().WithMany(x => x.AdditionalFieldsOptions).HasForeignKey(x => x.AdditionalFieldId);
        }
    }
}

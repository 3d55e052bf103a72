/*
 * Configures categories for EF Core: the Categories table in the context's default schema,
 * CategoryId as primary key, FriendlyId as a second unique key numbered from a database sequence,
 * a filter that hides deleted rows, and a tree of categories linked through ParentId.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Requests.Infrastructure.Encryption;
using Requests.Infrastructure.Entities;

namespace Requests.Infrastructure.EntityConfigurations
{
    public class CategoryEntityConfiguration : IEntityTypeConfiguration<Category>
    {
        public readonly IEncryptor _encryptor;

        public CategoryEntityConfiguration(IEncryptor encryptor) => _encryptor = encryptor;

        public void Configure(EntityTypeBuilder<Category> builder)
        {
            // Names stay plain: the request queries search and sort on them in SQL.
            builder.ToTable("Categories", RequestsContext.DEFAULT_SCHEMA);

            builder.HasKey(o => o.CategoryId);

            builder.HasAlternateKey(k => k.FriendlyId);

            // HiLo reserves blocks of numbers from the CategoriesDBSequenceHiLo sequence, so EF
            // Core sets FriendlyId on the client before insert instead of asking the database for
            // each row.
            builder.Property(p => p.FriendlyId).UseHiLo("CategoriesDBSequenceHiLo", RequestsContext.DEFAULT_SCHEMA);

            // Queries on categories leave out rows with IsDeleted set unless they call
            // IgnoreQueryFilters.
            builder.HasQueryFilter(f => !f.IsDeleted);

            builder.HasOne(x => x.ParentCategory).WithMany(x => x.Children).HasForeignKey(x => x.ParentId);
        }
    }
}

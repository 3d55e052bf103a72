/*
 * Maps each link between a category and a group to a row of CategoryInGroups in the category
 * schema, keyed by its own Id, with CategoryId pointing at the Category whose Groups collection
 * holds it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Requests.Infrastructure.Entities;

namespace Requests.Infrastructure.EntityConfigurations
{
    public class CategoryInGroupEntityConfiguration : IEntityTypeConfiguration<CategoryInGroup>
    {
        public void Configure(EntityTypeBuilder<CategoryInGroup> builder)
        {
            builder.ToTable("CategoryInGroups", RequestsContext.CATEGORY_SCHEMA);

            builder.HasKey(o => o.Id);

            builder.HasOne(o => o.Category).WithMany(o => o.Groups).HasForeignKey(o => o.CategoryId);
        }
    }
}

/*
 * Maps each link between a category and a location to a row of CategoryInLocations in the category
 * schema, keyed by its own Id, with CategoryId pointing at the Category whose Locations collection
 * holds it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Requests.Infrastructure.Entities;

namespace Requests.Infrastructure.EntityConfigurations
{
    public class CategoryInLocationEntityConfiguration : IEntityTypeConfiguration<CategoryInLocation>
    {
        public void Configure(EntityTypeBuilder<CategoryInLocation> builder)
        {
            builder.ToTable("CategoryInLocations", RequestsContext.CATEGORY_SCHEMA);

            builder.HasKey(o => o.Id);

            builder.HasOne(o => o.Category).WithMany(o => o.Locations).HasForeignKey(o => o.CategoryId);
        }
    }
}

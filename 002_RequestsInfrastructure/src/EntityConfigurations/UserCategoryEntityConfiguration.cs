/*
 * Maps UserCategory to the UserCategories table in the categories schema, apart from the request
 * tables, and links each row to a Category through CategoryId.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Requests.Infrastructure.Entities;

namespace Requests.Infrastructure.EntityConfigurations
{
    public class UserCategoryEntityConfiguration : IEntityTypeConfiguration<UserCategory>
    {
        public void Configure(EntityTypeBuilder<UserCategory> builder)
        {
            builder.ToTable("UserCategories", "categories");

            builder.HasKey(o => o.Id);

            builder.HasOne(o => o.Category).WithMany(o => o.Individuals).HasForeignKey(o => o.CategoryId);
        }
    }
}

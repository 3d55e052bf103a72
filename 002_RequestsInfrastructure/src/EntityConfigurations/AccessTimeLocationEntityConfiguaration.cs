/*
 * Maps AccessTimeLocation to AccessTimeLocations in the default schema, with Id as the key.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Requests.Infrastructure.Entities;

namespace Requests.Infrastructure.EntityConfigurations
{
    public class AccessTimeLocationEntityConfiguaration : IEntityTypeConfiguration<AccessTimeLocation>
    {
        public void Configure(EntityTypeBuilder<AccessTimeLocation> builder)
        {
            builder.ToTable("AccessTimeLocations", RequestsContext.DEFAULT_SCHEMA);

            builder.HasKey(o => o.Id);

            // Each row belongs to one AccessTime through AccessTimeId and appears in that
            // AccessTime's Locations collection.
            builder.HasOne(x => x.AccessTime).WithMany(x => x.Locations).HasForeignKey(x => x.AccessTimeId);
        }
    }
}

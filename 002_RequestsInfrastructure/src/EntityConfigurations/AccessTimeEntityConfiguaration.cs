using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Requests.Infrastructure.Entities;

namespace Requests.Infrastructure.EntityConfigurations
{
    public class AccessTimeEntityConfiguaration : IEntityTypeConfiguration<AccessTime>
    {
        public void Configure(EntityTypeBuilder<AccessTime> builder)
        {
            builder.ToTable("AccessTimes", RequestsContext.DEFAULT_SCHEMA);

            builder.HasKey(o => o.Id);

            // Ids are the System.DayOfWeek values the seed gives, Sunday being 0, so none is
            // drawn from the hi-lo sequence.
            builder.Property(p => p.Id).ValueGeneratedNever();
        }
    }
}

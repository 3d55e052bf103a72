/*
 * Maps RequestWorkflow to requests.RequestWorkflows, filters out soft-deleted rows and ties each
 * workflow to a category through CategoryId.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Requests.Infrastructure.Entities;

namespace Requests.Infrastructure.EntityConfigurations
{
    public class RequestWorkflowEntityConfiguration : IEntityTypeConfiguration<RequestWorkflow>
    {
        public void Configure(EntityTypeBuilder<RequestWorkflow> builder)
        {
            builder.ToTable("RequestWorkflows", "requests");

            builder.HasKey(o => o.Id);

            // The global filter applies to every query on this set unless IgnoreQueryFilters is
            // used.
            builder.HasQueryFilter(f => !f.IsDeleted);

            builder.Property(p => p.CategoryId);

            builder.HasOne(x => x.Category).WithMany(x => x.RequestWorkflows).HasForeignKey(x => x.CategoryId);
        }
    }
}

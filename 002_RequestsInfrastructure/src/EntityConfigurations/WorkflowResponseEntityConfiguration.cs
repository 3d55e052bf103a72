/*
 * Maps WorkflowResponse to requests.WorkflowResponses and links each row to a request through
 * RequestId.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Requests.Infrastructure.Entities;

namespace Requests.Infrastructure.EntityConfigurations
{
    public class WorkflowResponseEntityConfiguration : IEntityTypeConfiguration<WorkflowResponse>
    {
        public void Configure(EntityTypeBuilder<WorkflowResponse> builder)
        {
            builder.ToTable("WorkflowResponses", "requests");

            builder.HasKey(o => o.Id);

            builder.Property(p => p.RequestId);

            // No query filter is set here, so these rows are returned even when the linked Request
            // is soft-deleted and filtered out.
            builder.HasOne(x => x.Request).WithMany(x => x.WorkflowResponses).HasForeignKey(x => x.RequestId);
        }
    }
}

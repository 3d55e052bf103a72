/*
 * EF Core context for the requests data, which also acts as the unit of work that the repositories
 * expose and commit through. Model building declares two hi-lo sequences first and then applies
 * eighteen entity configurations, ten of which receive the injected encryptor. Repositories only
 * stage changes on a shared instance, and SaveEntitiesAsync or SaveEntities writes all of them in
 * one SaveChanges call.
 */
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.DataProtection.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Requests.Infrastructure.Abstractions;
using Requests.Infrastructure.EntityConfigurations;
using Requests.Infrastructure.Entities;
using Requests.Infrastructure.Entities.Auditing;
using Requests.Infrastructure.Encryption;
using System.Threading;
using System.Threading.Tasks;

namespace Requests.Infrastructure
{
    public class RequestsContext : DbContext, IUnitOfWork
    {
        #region Const-Variables
        /// <summary>
        /// DEFAULT_SCHEMA is also the schema that holds both hi-lo sequences declared in SetHiLo.
        /// </summary>
        public const string DEFAULT_SCHEMA = "requests";
        public const string CATEGORY_SCHEMA = "categories";

        /// <summary>
        /// Set once by the constructor and read only while the model is built. Because EF Core
        /// caches the model per context type by default, the configurations keep the encryptor of
        /// the first instance that builds it.
        /// </summary>
        public readonly IEncryptor _encryptor;

        public DbSet<Request> Requests { get; set; }

        public DbSet<Category> Categories { get; set; }

        public DbSet<Response> Responses { get; set; }

        public DbSet<Status> Statuses { get; set; }

        public DbSet<StatusChange> StatusChanges { get; set; }

        public DbSet<SystemMessage> SystemMessages { get; set; }

        public DbSet<RequestLocation> RequestLocations { get; set; }

        public DbSet<AuditEntry> AuditLogs { get; set; }

        public DbSet<AccessTime> AccessTimes { get; set; }

        public DbSet<AccessTimeLocation> AccessTimeLocations { get; set; }

        public DbSet<ActivityLog> ActivityLogs { get; set; }

        public DbSet<AdditionalField> AdditionalFields { get; set; }

        /// <summary>
        /// These set names differ from their entity types: Locations holds CategoryInLocation,
        /// Groups holds CategoryInGroup and Individuals holds UserCategory.
        /// </summary>
        public DbSet<CategoryInLocation> Locations { get; set; }

        public DbSet<CategoryInGroup> Groups { get; set; }

        public DbSet<UserCategory> Individuals { get; set; }

        public DbSet<AdditionalFieldOption> AdditionalFieldOptions { get; set; }

        public DbSet<AdditionalFieldSubmission> AdditionalFieldSubmissions { get; set; }

        public DbSet<RequestWorkflow> RequestWorkflows { get; set; }

        public DbSet<WorkflowResponse> WorkflowResponses { get; set; }

        public DbSet<UserRequestQuota> RequestQuotas { get; set; }

        public DbSet<SupportedFileType> SupportedFileTypes { get; set; }

        public DbSet<RequestAttachment> RequestAttachment { get; set; }

        public DbSet<UserDefaultLocation> UserDefaultLocations { get; set; }

        #endregion Const-Variables

        public RequestsContext(DbContextOptions<RequestsContext> options, IEncryptor encryptor) : base(options)
        {
            _encryptor = encryptor;
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);

            SetHiLo(modelBuilder);

            // ApplyConfiguration runs each configuration's Configure immediately, in this order,
            // against the same ModelBuilder, and it returns that builder so the calls can chain.
            modelBuilder.ApplyConfiguration(new AuditEntryEntityConfiguration(_encryptor))
                .ApplyConfiguration(new RequestEntityConfiguration(_encryptor))
                .ApplyConfiguration(new CategoryEntityConfiguration(_encryptor))
                .ApplyConfiguration(new ResponseEntityConfiguration(_encryptor))
                .ApplyConfiguration(new StatusEntityConfiguration(_encryptor))
                .ApplyConfiguration(new StatusChangeEntityConfiguration(_encryptor))
                .ApplyConfiguration(new ActivityEntryEntityConfiguration(_encryptor))
                .ApplyConfiguration(new AccessTimeLocationEntityConfiguaration())
                .ApplyConfiguration(new AccessTimeEntityConfiguaration())
                .ApplyConfiguration(new AdditionalFieldOptionEntityConfiguration(_encryptor))
                .ApplyConfiguration(new AddtionalFieldEntityConfiguration(_encryptor))
                .ApplyConfiguration(new AdditionalFieldSubmissionEntityConfiguration(_encryptor))
                .ApplyConfiguration(new UserCategoryEntityConfiguration())
                .ApplyConfiguration(new CategoryInGroupEntityConfiguration())
                .ApplyConfiguration(new CategoryInLocationEntityConfiguration())
                .ApplyConfiguration(new RequestWorkflowEntityConfiguration())
                .ApplyConfiguration(new WorkflowResponseEntityConfiguration())
                .ApplyConfiguration(new RequestAttachmentConfiguration())
                .ApplyConfiguration(new UserRequestQuotaEntityConfiguration())
                .ApplyConfiguration(new UserDefaultLocationEntityConfiguration());
        }

        /// <summary>
        /// Declares a long sequence and an int sequence in DEFAULT_SCHEMA, both starting at 1 and
        /// incrementing by 1, and registers each one with UseHiLo. With hi-lo, EF Core reserves a
        /// block of keys per database round trip and the block size is the sequence increment, so
        /// here each fetch from a sequence yields one key.
        /// </summary>
        protected void SetHiLo(ModelBuilder modelBuilder)
        {
            modelBuilder.HasSequence<long>("RequestsDBSequenceHiLo", DEFAULT_SCHEMA)
                .StartsAt(1)
                .IncrementsBy(1);

            modelBuilder.UseHiLo("RequestsDBSequenceHiLo", DEFAULT_SCHEMA);

            modelBuilder.HasSequence<int>("CategoriesDBSequenceHiLo", DEFAULT_SCHEMA)
                .StartsAt(1)
                .IncrementsBy(1);

            modelBuilder.UseHiLo("CategoriesDBSequenceHiLo", DEFAULT_SCHEMA);
        }

        public async Task<bool> SaveEntitiesAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // Returns true once the save completes, even if no rows changed; a failed save throws
            // rather than returning false.
            await base.SaveChangesAsync();

            return true;
        }

        public bool SaveEntities()
        {
            // Returns false when no rows were affected, unlike the async variant.
            return base.SaveChanges() > 0;
        }
    }
}

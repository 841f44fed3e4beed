/*
 * Maps the sync engine's entity classes onto SQL Server tables through Entity Framework Core. The
 * constructors only store a connection string and an optional timeout. OnConfiguring turns these
 * into SQL Server options when EF first configures the context. OnModelCreating names every table,
 * primary key and ID column explicitly, and ties foreign keys to the ProviderInstance, Provider,
 * ProviderType and ProviderObject rows that own them. Several tables carry row-version columns or
 * a concurrency token, so a save that overwrites a row changed by someone else since it was read
 * fails instead of silently winning.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using SourceCode.Sync.Storage.Sql.Migrations;
using SourceCode.Sync.Storage.Sql.Models;

namespace SourceCode.Sync.Storage.Sql
{
    /// <summary>
    /// The sync engine's tables in the SyncEngine schema of SQL Server. Migrations are rendered by
    /// <see cref="ExtendedMigrationsSqlGenerator"/>, which knows the view and procedure operations.
    /// </summary>
    public class SyncEngineContext : DbContext
    {
        /// <summary>
        /// Serves both as the model's default schema and as the schema of the migrations history
        /// table, so applied migrations are tracked beside the tables they created.
        /// </summary>
        internal const string Schema = "SyncEngine";

        /// <summary>
        /// Both fields are read only in OnConfiguring, and not at all when the options builder is
        /// already configured.
        /// </summary>
        private readonly string _connectionString;
        /// <summary>
        /// Null keeps EF Core's default command timeout; a value is applied, in seconds, to every
        /// command the context sends.
        /// </summary>
        private readonly int? _commandTimeoutSeconds;

        public SyncEngineContext(string connectionString)
            : this(connectionString, null)
        {
        }

        public SyncEngineContext(string connectionString, int? commandTimeoutSeconds)
        {
            _connectionString = connectionString;
            _commandTimeoutSeconds = commandTimeoutSeconds;
        }

        public DbSet<Models.Identity> Identities { get; set; }

        public DbSet<IdentityAudit> AuditEntries { get; set; }

        public DbSet<IdentityLink> IdentityLinks { get; set; }

        public DbSet<IdentityLinkKey> IdentityLinkKeys { get; set; }

        public DbSet<IdentityLinkResult> IdentityLinkResults { get; set; }

        public DbSet<IdentityManagerResult> IdentityManagerResults { get; set; }

        public DbSet<IdentityProperty> IdentityProperties { get; set; }

        public DbSet<Provider> Providers { get; set; }

        public DbSet<ProviderInstance> ProviderInstances { get; set; }

        public DbSet<ProviderInstanceRuntimeConfig> ProviderInstanceRuntimeConfigs { get; set; }

        public DbSet<ProviderObject> ProviderObjects { get; set; }

        public DbSet<ProviderObjectProperty> ProviderObjectProperties { get; set; }

        public DbSet<ProviderObjectPropertyMapping> ProviderObjectPropertyMappings { get; set; }

        public DbSet<ProviderObjectPropertyType> ProviderObjectPropertyTypes { get; set; }

        public DbSet<ProviderType> ProviderTypes { get; set; }

        public DbSet<RepositoryConfig> RepositoryConfigEntries { get; set; }

        public DbSet<ResourceOperationLog> ResourceOperationLogs { get; set; }

        public DbSet<RunHistory> RunHistoryEntries { get; set; }

        public DbSet<StatusIndicator> StatusIndicators { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // If a provider was already configured on the builder, none of the settings below
            // apply: not the connection string, the timeout, the history table or the generator
            // swap.
            if (!optionsBuilder.IsConfigured)
            {
                optionsBuilder.UseSqlServer(_connectionString, sql =>
                {
                    sql.MigrationsHistoryTable("__EFMigrationsHistory", Schema);
                    if (_commandTimeoutSeconds.HasValue)
                    {
                        sql.CommandTimeout(_commandTimeoutSeconds);
                    }
                });
                // The replaced generator renders every migration into SQL, whether it is applied
                // at run time or scripted; EF's stock generator has no handling for custom view
                // and procedure operations.
                optionsBuilder.ReplaceService<IMigrationsSqlGenerator, ExtendedMigrationsSqlGenerator>();
            }
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Every ToTable call below gives only a table name, so each table lands in Schema
            // through this default.
            modelBuilder.HasDefaultSchema(Schema);

            modelBuilder.Entity<Models.Identity>(b =>
            {
                // Key constraints are named explicitly so the model's names match the constraint
                // names in the database; a key without HasName gets EF's convention name, PK_
                // followed by the table name.
                b.ToTable("Identity").HasKey(e => e.Id).HasName("PK_Identity");
                // The renames set the exact column names that migrations create, such as ID rather
                // than Id.
                b.Property(e => e.Id).HasColumnName("ID");
                b.Property(e => e.ProviderInstanceId).HasColumnName("ProviderInstanceID");
                // LastModified is a SQL Server rowversion that the database changes on every
                // write; EF adds its loaded value to the WHERE of each UPDATE and DELETE, and when
                // no row matches, SaveChanges throws DbUpdateConcurrencyException.
                b.Property(e => e.LastModified).IsRowVersion();
                b.HasOne(e => e.ProviderInstance).WithMany(p => p.Identities).HasForeignKey(e => e.ProviderInstanceId);
            });

            modelBuilder.Entity<IdentityAudit>(b =>
            {
                b.ToTable("_IdentityAudit").HasKey(e => e.Id).HasName("PK_IdentityAudit");
                b.Property(e => e.Id).HasColumnName("ID");
            });

            modelBuilder.Entity<IdentityLink>(b =>
            {
                // One row per source and target hash pair within a provider instance: the pair
                // A-to-B may appear once under instance 1 and again under instance 2, but not
                // twice under instance 1.
                b.ToTable("IdentityLink").HasKey(e => new { e.ProviderInstanceId, e.SourceHashKey, e.TargetHashKey }).HasName("PK_IdentityLink");
                b.Property(e => e.ProviderInstanceId).HasColumnName("ProviderInstanceID");
                b.Property(e => e.LastModified).IsRowVersion();
                b.HasOne(e => e.ProviderInstance).WithMany(p => p.IdentityLinks).HasForeignKey(e => e.ProviderInstanceId);
            });

            modelBuilder.Entity<IdentityLinkKey>(b =>
            {
                b.ToTable("IdentityLinkKey").HasKey(e => new { e.ProviderInstanceId, e.HashKey }).HasName("PK_IdentityLinkKey");
                b.Property(e => e.ProviderInstanceId).HasColumnName("ProviderInstanceID");
                b.HasOne(e => e.ProviderInstance).WithMany(p => p.LinkKeys).HasForeignKey(e => e.ProviderInstanceId);
            });

            modelBuilder.Entity<IdentityLinkResult>(b =>
            {
                // The two result tables have composite keys but no column renames, key names or
                // relationships, so their keys take EF's convention names and their columns are
                // spelled like the properties.
                b.ToTable("IdentityLinkResults").HasKey(e => new { e.SourceProviderInstanceId, e.SourceHashKey, e.TargetHashKey });
            });

            modelBuilder.Entity<IdentityManagerResult>(b =>
            {
                b.ToTable("IdentityManagerResults").HasKey(e => new { e.ProviderInstanceId, e.HashKey });
            });

            modelBuilder.Entity<IdentityProperty>(b =>
            {
                // One row per property name for each provider instance and hash key; writing a
                // second value under the same name must update the existing row rather than insert
                // a new one.
                b.ToTable("IdentityProperty").HasKey(e => new { e.ProviderInstanceId, e.HashKey, e.Name }).HasName("PK_IdentityProperty");
                b.Property(e => e.ProviderInstanceId).HasColumnName("ProviderInstanceID");
                b.Property(e => e.LastModified).IsRowVersion();
                // PropertyTypeId has no rename, so its column keeps that spelling; it refers to
                // ProviderObjectPropertyType, whose IDs the database never generates.
                b.HasOne(e => e.PropertyType).WithMany(t => t.IdentityProperties).HasForeignKey(e => e.PropertyTypeId);
                b.HasOne(e => e.ProviderInstance).WithMany(p => p.IdentityProperties).HasForeignKey(e => e.ProviderInstanceId);
            });

            modelBuilder.Entity<Provider>(b =>
            {
                b.ToTable("Provider").HasKey(e => e.Id).HasName("PK_Provider");
                b.Property(e => e.Id).HasColumnName("ID");
                b.Property(e => e.TypeId).HasColumnName("ProviderTypeID");
                b.HasOne(e => e.Type).WithMany(t => t.Providers).HasForeignKey(e => e.TypeId);
            });

            modelBuilder.Entity<ProviderInstance>(b =>
            {
                b.ToTable("ProviderInstance").HasKey(e => e.Id).HasName("PK_ProviderInstance");
                b.Property(e => e.Id).HasColumnName("ID");
                b.Property(e => e.ProviderId).HasColumnName("ProviderID");
                // ActiveServerID is a concurrency token, so EF puts its loaded value in the WHERE
                // of each update. If two servers both read the row with ActiveServerID 5 and each
                // tries to set its own ID, the first save succeeds. The second matches no row and
                // throws DbUpdateConcurrencyException.
                b.Property(e => e.ActiveServerId).HasColumnName("ActiveServerID").IsConcurrencyToken();
                b.HasOne(e => e.Provider).WithMany(p => p.Instances).HasForeignKey(e => e.ProviderId);
            });

            modelBuilder.Entity<ProviderInstanceRuntimeConfig>(b =>
            {
                b.ToTable("ProviderInstanceRuntimeConfig").HasKey(e => e.Id).HasName("PK_ProviderInstanceRuntimeConfig");
                b.Property(e => e.Id).HasColumnName("ID");
                b.Property(e => e.ProviderInstanceId).HasColumnName("ProviderInstanceID");
                b.HasOne(e => e.ProviderInstance).WithMany(p => p.RuntimeConfigs).HasForeignKey(e => e.ProviderInstanceId);
            });

            modelBuilder.Entity<ProviderObject>(b =>
            {
                b.ToTable("ProviderObject").HasKey(e => e.Id).HasName("PK_ProviderObject");
                b.Property(e => e.Id).HasColumnName("ID");
                b.Property(e => e.ProviderTypeId).HasColumnName("ProviderTypeID");
                b.HasOne(e => e.ProviderType).WithMany(t => t.ProviderObjects).HasForeignKey(e => e.ProviderTypeId);
            });

            modelBuilder.Entity<ProviderObjectProperty>(b =>
            {
                b.ToTable("ProviderObjectProperty").HasKey(e => e.Id).HasName("PK_ProviderObjectProperty");
                b.Property(e => e.Id).HasColumnName("ID");
                b.Property(e => e.ProviderObjectId).HasColumnName("ProviderObjectID");
                b.Property(e => e.ProviderObjectPropertyTypeId).HasColumnName("ProviderObjectPropertyTypeID");
                b.HasOne(e => e.ProviderObject).WithMany(o => o.Properties).HasForeignKey(e => e.ProviderObjectId);
                b.HasOne(e => e.ProviderObjectPropertyType).WithMany(t => t.Properties).HasForeignKey(e => e.ProviderObjectPropertyTypeId);
            });

            modelBuilder.Entity<ProviderObjectPropertyMapping>(b =>
            {
                // The key allows one mapping per source and target property pair.
                b.ToTable("ProviderObjectPropertyMapping").HasKey(e => new { e.SourceProviderObjectPropertyId, e.TargetProviderObjectPropertyId }).HasName("PK_ProviderObjectPropertyMapping");
                b.Property(e => e.SourceProviderObjectPropertyId).HasColumnName("SourceProviderObjectPropertyID");
                b.Property(e => e.TargetProviderObjectPropertyId).HasColumnName("TargetProviderObjectPropertyID");
                b.HasOne(e => e.TargetProperty).WithMany(p => p.Mappings).HasForeignKey(e => e.TargetProviderObjectPropertyId);
            });

            modelBuilder.Entity<ProviderObjectPropertyType>(b =>
            {
                b.ToTable("ProviderObjectPropertyType").HasKey(e => e.Id).HasName("PK_ProviderObjectPropertyType");
                // IDs are never generated by the database, so each new property type row must be
                // given its ID before it is saved.
                b.Property(e => e.Id).HasColumnName("ID").ValueGeneratedNever();
            });

            modelBuilder.Entity<ProviderType>(b =>
            {
                b.ToTable("ProviderType").HasKey(e => e.Id).HasName("PK_ProviderType");
                b.Property(e => e.Id).HasColumnName("ID");
            });

            modelBuilder.Entity<RepositoryConfig>(b =>
            {
                // The key pairs ID with ConfigKey, so one ID can hold many configuration keys,
                // each only once.
                b.ToTable("RepositoryConfig").HasKey(e => new { e.Id, e.ConfigKey }).HasName("PK_RepositoryConfig");
                b.Property(e => e.Id).HasColumnName("ID");
            });

            modelBuilder.Entity<ResourceOperationLog>(b =>
            {
                b.ToTable("ResourceOperationLog").HasKey(e => e.Id).HasName("PK_ResourceOperationLog");
                b.Property(e => e.Id).HasColumnName("ID");
                b.Property(e => e.CorrelationId).HasColumnName("CorrelationID");
                b.Property(e => e.ProviderInstanceId).HasColumnName("ProviderInstanceID");
                b.HasOne(e => e.ProviderInstance).WithMany(p => p.ResourceOperationLogs).HasForeignKey(e => e.ProviderInstanceId);
            });

            modelBuilder.Entity<RunHistory>(b =>
            {
                b.ToTable("RunHistory").HasKey(e => e.Id).HasName("PK_RunHistory");
                b.Property(e => e.Id).HasColumnName("ID");
                b.Property(e => e.ProviderInstanceId).HasColumnName("ProviderInstanceID");
                b.HasOne(e => e.ProviderInstance).WithMany(p => p.RunHistoryEntries).HasForeignKey(e => e.ProviderInstanceId);
            });

            modelBuilder.Entity<StatusIndicator>(b =>
            {
                b.ToTable("Status").HasKey(e => e.Id).HasName("PK_Status");
                b.Property(e => e.Id).HasColumnName("ID");
            });
        }
    }
}

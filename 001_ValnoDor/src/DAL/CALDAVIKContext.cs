/*
 * Sets up the Entity Framework context for the application's database, with one DbSet per stored
 * entity type and a migrate-to-latest initializer. When the model is built, every configured
 * entity uses MapInheritedProperties, so properties declared on a base class become columns of
 * each entity's own table rather than of a shared base table. A custom convention also copies
 * DefaultValueAttribute values into the model as column annotations.
 */
using System.Linq;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;
using ValnoDor.Models.Entities;

namespace ValnoDor.DAL
{
    public class CALDAVIKContext : DbContext
    {
        public DbSet<User> Users { get; set; }
        public DbSet<Capture> Captures { get; set; }
        public DbSet<Video> Videos { get; set; }
        public DbSet<LocalSettings> LocalSettings { get; set; }
        public DbSet<LiveLayout> LiveLayouts { get; set; }
        public DbSet<ReplayLayout> ReplayLayouts { get; set; }
        public DbSet<ChartSeries> ChartSeries { get; set; }
        public DbSet<Chart> Charts { get; set; }
        public DbSet<Marker> Markers { get; set; }
        public DbSet<MarkerType> MarkerTypes { get; set; }
        public DbSet<ReadoutsEntity> ReadoutsEntities { get; set; }
        public DbSet<ProfileUnits> ProfileUnits { get; set; }
        public DbSet<ChartsUnits> ChartsUnits { get; set; }
        public CALDAVIKContext() : base("name=CALDAVIKContext")
        {
            // Runs on every construction and registers an initializer that applies any pending
            // migrations from the Configuration class, so the schema matches the model on first
            // use.
            Database.SetInitializer<CALDAVIKContext>(new MigrateDatabaseToLatestVersion<CALDAVIKContext, Configuration>());
            // With automatic change detection off, edits made to tracked entities are not noticed
            // on their own, so Repository's updates set entity state or copy values through the
            // entry instead.
            Configuration.AutoDetectChangesEnabled = false;
        }
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            // Turns a DefaultValueAttribute on a property into a column annotation named
            // SqlDefaultValue, an enum as its number. A property may carry at most one such
            // attribute, because of SingleOrDefault.
            var convention = new AttributeToColumnAnnotationConvention<System.ComponentModel.DefaultValueAttribute, string>("SqlDefaultValue", (p, attributes) => attributes.SingleOrDefault().Value is System.Enum e ? e.ToString("d") : attributes.SingleOrDefault().Value.ToString());
            modelBuilder.Conventions.Add(convention);
            // Each Map call of this form gives the entity its own table holding its inherited
            // columns. Quadrant has no DbSet but is still added to the model by its call here.
            modelBuilder.Entity<Capture>().Map(m => m.MapInheritedProperties());
            modelBuilder.Entity<ReadoutsEntity>().Map(m =>  m.MapInheritedProperties());
            modelBuilder.Entity<User>().Map(m => m.MapInheritedProperties());
            modelBuilder.Entity<Video>().Map(m => m.MapInheritedProperties());
            modelBuilder.Entity<LocalSettings>().Map(m => m.MapInheritedProperties());
            modelBuilder.Entity<ChartsUnits>().Map(m => m.MapInheritedProperties());
            modelBuilder.Entity<ProfileUnits>().Map(m => m.MapInheritedProperties());
            modelBuilder.Entity<LiveLayout>().Map(m => m.MapInheritedProperties());
            modelBuilder.Entity<ReplayLayout>().Map(m => m.MapInheritedProperties());
            modelBuilder.Entity<Quadrant>().Map(m => m.MapInheritedProperties());
            modelBuilder.Entity<Chart>().Map(m => m.MapInheritedProperties());
            modelBuilder.Entity<ChartSeries>().Map(m => m.MapInheritedProperties());
            modelBuilder.Entity<Marker>().Map(m => m.MapInheritedProperties());
            modelBuilder.Entity<MarkerType>().Map(m => m.MapInheritedProperties());
        }
    }
}

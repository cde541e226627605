// Stand-in for the OSharp library (not served here): the default EF Core context. It maps every
// entity class of the program (table = class name or its [Table] name, column = property name) and stamps who wrote a
// row and when.
using System.Reflection;
using System.Security.Claims;
using Microsoft.EntityFrameworkCore;
using OSharp.Identity;

namespace OSharp.Entity
{
    public class DefaultDbContext : DbContext
    {
        private readonly IHttpContextAccessor _httpContextAccessor;

        public DefaultDbContext(DbContextOptions<DefaultDbContext> options, IHttpContextAccessor httpContextAccessor)
            : base(options)
        {
            _httpContextAccessor = httpContextAccessor;
        }

        /// <summary>The entity classes of the program: every class that has a key.</summary>
        public static IEnumerable<Type> EntityTypes => typeof(DefaultDbContext).Assembly.GetTypes()
            .Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericType
                && t.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEntity<>)));

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            foreach (Type type in EntityTypes)
            {
                modelBuilder.Entity(type).ToTable(type.GetCustomAttribute<System.ComponentModel.DataAnnotations.Schema.TableAttribute>()?.Name ?? type.Name);
            }
            foreach (var property in modelBuilder.Model.GetEntityTypes().SelectMany(t => t.GetProperties())
                .Where(p => p.ClrType == typeof(decimal) || p.ClrType == typeof(decimal?)))
            {
                // SQLite keeps decimals as text, which neither sorts nor compares as numbers.
                property.SetValueConverter(property.ClrType == typeof(decimal)
                    ? new Microsoft.EntityFrameworkCore.Storage.ValueConversion.ValueConverter<decimal, double>(v => (double)v, v => (decimal)v)
                    : new Microsoft.EntityFrameworkCore.Storage.ValueConversion.ValueConverter<decimal?, double?>(v => (double?)v, v => (decimal?)v));
            }
        }

        public override int SaveChanges(bool acceptAllChangesOnSuccess)
        {
            StampAudit();
            return base.SaveChanges(acceptAllChangesOnSuccess);
        }

        public override Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
        {
            StampAudit();
            return base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
        }

        /// <summary>Sets the creator and time of added rows, and the updater and time of changed rows, where the entity has them.</summary>
        private void StampAudit()
        {
            ClaimsPrincipal user = _httpContextAccessor?.HttpContext?.User;
            int? userId = user?.Identity?.GetUserId<int?>();
            string userName = user?.Identity?.GetNickName() ?? user?.Identity?.GetUserName();
            foreach (var entry in ChangeTracker.Entries())
            {
                void Set(string name, object value, bool onlyEmpty)
                {
                    var property = entry.Metadata.FindProperty(name) == null ? null : entry.Property(name);
                    if (property != null && value != null && (!onlyEmpty || property.CurrentValue == null || property.CurrentValue.Equals(default(DateTime))))
                    {
                        property.CurrentValue = value;
                    }
                }
                if (entry.State == EntityState.Added)
                {
                    Set("CreatedTime", DateTime.Now, true);
                    Set("CreatedId", userId, true);
                    Set("CreatedUser", userName, true);
                }
                else if (entry.State == EntityState.Modified)
                {
                    Set("LastUpdatedTime", DateTime.Now, false);
                    Set("LastUpdaterId", userId, false);
                    Set("LastUpdatedUser", userName, false);
                }
            }
        }
    }
}

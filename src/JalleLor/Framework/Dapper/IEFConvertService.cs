using Microsoft.EntityFrameworkCore;

namespace JalleLor.Framework.Dapper
{
    /// <summary>Turns database names into the entity model's names and back, for SQL that the code builds.</summary>
    public interface IEFConvertService
    {
        /// <summary>The entity type stored in table <paramref name="tableName"/> (any case), or null.</summary>
        Type GetEntityType(string tableName);

        /// <summary>The column of property <paramref name="propertyName"/> of an entity type.</summary>
        string GetColumnName(Type entityType, string propertyName);
    }

    public class EFConvertService : IEFConvertService
    {
        private readonly DbContext _context;

        public EFConvertService(DbContext context)
        {
            _context = context;
        }

        public Type GetEntityType(string tableName)
            => _context.Model.GetEntityTypes().FirstOrDefault(t => string.Equals(t.GetTableName(), tableName, StringComparison.OrdinalIgnoreCase))?.ClrType;

        public string GetColumnName(Type entityType, string propertyName)
            => _context.Model.FindEntityType(entityType)?.FindProperty(propertyName)?.GetColumnName() ?? propertyName;
    }
}

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

namespace JalleLor.Framework.Dapper
{
    /// <summary>Maps between the tables and columns of the database and the entity classes of the program.</summary>
    public interface IEFConvertService
    {
        /// <summary>The entity class stored in <paramref name="tableName"/>, or null when no entity is.</summary>
        Type GetEntityType(string tableName);

        /// <summary>The column that holds <paramref name="propertyName"/> of <paramref name="entityType"/>.</summary>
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
        {
            return _context.Model.GetEntityTypes().FirstOrDefault(t => string.Equals(t.GetTableName(), tableName, StringComparison.OrdinalIgnoreCase))?.ClrType;
        }

        public string GetColumnName(Type entityType, string propertyName)
        {
            IEntityType type = _context.Model.FindEntityType(entityType);
            IProperty property = type?.FindProperty(propertyName);
            return property?.GetColumnName(StoreObjectIdentifier.Table(type.GetTableName(), type.GetSchema())) ?? propertyName;
        }
    }
}

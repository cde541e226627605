using System.Linq.Expressions;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;

namespace JalleLor.Core.Extensions
{
    /// <summary>
    /// Marks a property that is not stored with its row but read from another table: the property of
    /// the same name on the <see cref="EntityType"/> row whose Id is this row's <see cref="ForeignKey"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class LeftJoinAttribute : Attribute
    {
        public LeftJoinAttribute(Type entityType, string foreignKey)
        {
            EntityType = entityType;
            ForeignKey = foreignKey;
        }

        public Type EntityType { get; }

        public string ForeignKey { get; }
    }

    public static class LeftJoinExtensions
    {
        /// <summary>
        /// Runs the query and fills the <see cref="LeftJoinAttribute"/> properties of its rows from the
        /// joined tables; a row without a match keeps null.
        /// </summary>
        public static IQueryable<T> AddLeftJoinProperty<T>(this IQueryable<T> source)
        {
            List<T> rows = source.ToList();
            EntityQueryRootExpression root = Roots(source.Expression).FirstOrDefault();
            foreach (PropertyInfo property in typeof(T).GetProperties())
            {
                LeftJoinAttribute join = property.GetCustomAttribute<LeftJoinAttribute>();
                if (join == null || root == null || rows.Count == 0)
                {
                    continue;
                }
                PropertyInfo foreignKey = typeof(T).GetProperty(join.ForeignKey);
                PropertyInfo joinedId = join.EntityType.GetProperty("Id"), joinedValue = join.EntityType.GetProperty(property.Name);
                Array keys = rows.Select(r => foreignKey.GetValue(r)).Where(k => k != null).Distinct().Select(k => Convert.ChangeType(k, joinedId.PropertyType)).ToArray();
                Array typedKeys = Array.CreateInstance(joinedId.PropertyType, keys.Length);
                Array.Copy(keys, typedKeys, keys.Length);
                // Joined rows: Id in keys, read without tracking.
                ParameterExpression m = Expression.Parameter(join.EntityType, "m");
                Expression joined = Expression.Call(typeof(EntityFrameworkQueryableExtensions), nameof(EntityFrameworkQueryableExtensions.AsNoTracking), new[] { join.EntityType },
                    new EntityQueryRootExpression(root.QueryProvider, root.EntityType.Model.FindEntityType(join.EntityType)));
                joined = Expression.Call(typeof(Queryable), nameof(Queryable.Where), new[] { join.EntityType }, joined, Expression.Quote(Expression.Lambda(
                    Expression.Call(typeof(Enumerable), nameof(Enumerable.Contains), new[] { joinedId.PropertyType }, Expression.Constant(typedKeys), Expression.Property(m, joinedId)), m)));
                Dictionary<object, object> values = root.QueryProvider.CreateQuery(joined).Cast<object>()
                    .ToDictionary(joinedId.GetValue, joinedValue.GetValue);
                foreach (T row in rows)
                {
                    object key = foreignKey.GetValue(row);
                    property.SetValue(row, key != null && values.TryGetValue(Convert.ChangeType(key, joinedId.PropertyType), out object value) ? value : null);
                }
            }
            return rows.AsQueryable();
        }

        /// <summary>The table roots of a query's expression.</summary>
        private static IEnumerable<EntityQueryRootExpression> Roots(Expression expression)
        {
            if (expression is EntityQueryRootExpression root)
            {
                return new[] { root };
            }
            return expression is MethodCallExpression call ? call.Arguments.SelectMany(Roots) : Enumerable.Empty<EntityQueryRootExpression>();
        }
    }
}

// Stand-in for the OSharp library (not served here): telling entity types apart.
namespace OSharp.Entity
{
    public static class EntityTypeExtensions
    {
        /// <summary>Whether the type is an entity: a class with a key (IEntity&lt;TKey&gt;).</summary>
        public static bool IsEntityType(this Type type)
            => type.IsClass && !type.IsAbstract && type.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEntity<>));
    }
}

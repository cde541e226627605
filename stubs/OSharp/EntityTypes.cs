// Stand-in for the OSharp library (not served here): telling entity types apart, and the fixed ids
// by which data permissions name them.
namespace OSharp.Entity
{
    public static class EntityTypeExtensions
    {
        /// <summary>Whether the type is an entity: a class with a key (IEntity&lt;TKey&gt;).</summary>
        public static bool IsEntityType(this Type type)
            => type.IsClass && !type.IsAbstract && type.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEntity<>));
    }

    /// <summary>An entity type of the program under a fixed id.</summary>
    public class EntityInfo : IEntity<Guid>
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>The full name of the entity class.</summary>
        public string TypeName { get; set; }
    }
}

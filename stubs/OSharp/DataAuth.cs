// Stand-in for the OSharp library (not served here): the operations that data permissions cover,
// and the filters by which the repository applies them.
using OSharp.Filter;

namespace OSharp.Authorization
{
    public enum DataAuthOperation
    {
        Read,
        Update,
        Delete
    }

    /// <summary>The data permissions of the signed-in user, which the repository applies.</summary>
    public interface IDataAuthFilterProvider
    {
        /// <summary>The filter groups of the user's rules for the entity type and operation, any of which lets a row through; null where no rule limits the user.</summary>
        FilterGroup[] GetFilterGroups(Type entityType, DataAuthOperation operation);
    }
}

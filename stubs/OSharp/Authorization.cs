// Stand-in for the OSharp library (not served here): names used by the permission code.
namespace OSharp.Authorization
{
    /// <summary>What a business permission cache item does to the cache.</summary>
    public enum BusinessAuthOperation
    {
        Update
    }
}

namespace OSharp.Authorization.Modules
{
    /// <summary>Common function names that dependencies refer to.</summary>
    public enum Action
    {
        Read,
        ReadAll
    }
}

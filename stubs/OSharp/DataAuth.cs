// Stand-in for the OSharp library (not served here): the operations that data permissions cover.
namespace OSharp.Authorization
{
    public enum DataAuthOperation
    {
        Read,
        Update,
        Delete
    }
}

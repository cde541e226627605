// Stand-in for the OSharp library (not served here): the mark of an action that the front end
// polls. Metadata only.
namespace OSharp.AspNetCore.Mvc
{
    [AttributeUsage(AttributeTargets.Method)]
    public class PollingMethodAttribute : Attribute
    {
    }
}

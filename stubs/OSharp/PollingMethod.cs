// Stand-in for the OSharp library (not served here): marks an action that the front end polls.
// Metadata only.
namespace OSharp.AspNetCore.Mvc
{
    [AttributeUsage(AttributeTargets.Method)]
    public class PollingMethodAttribute : Attribute
    {
    }
}

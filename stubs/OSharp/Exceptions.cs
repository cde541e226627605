// Stand-in for the OSharp library (not served here): its exception type.
namespace OSharp.Exceptions
{
    /// <summary>An error of the business rules, with a message for the user.</summary>
    public class OsharpException : Exception
    {
        public OsharpException(string message) : base(message) { }
    }
}

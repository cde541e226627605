// Stand-in for the OSharp library (not served here): the library's exception.
namespace OSharp.Exceptions
{
    /// <summary>An error of the framework or of a business rule; the action answers it with its message.</summary>
    public class OsharpException : Exception
    {
        public OsharpException(string message) : base(message) { }
    }
}

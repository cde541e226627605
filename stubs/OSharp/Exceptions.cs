// Stand-in for the OSharp library (not served here): the exception of a business rule.
namespace OSharp.Exceptions
{
    public class OsharpException : Exception
    {
        public OsharpException(string message) : base(message) { }
    }
}

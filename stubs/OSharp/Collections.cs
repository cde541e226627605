// Stand-in for the OSharp library (not served here): collection helpers.
namespace OSharp.Collections
{
    public static class CollectionExtensions
    {
        /// <summary>The items as text, joined by <paramref name="separator"/>.</summary>
        public static string ExpandAndToString<T>(this IEnumerable<T> source, string separator = ",")
            => string.Join(separator, source);
    }
}

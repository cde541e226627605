// Stand-in for the OSharp library (not served here): the argument check as an extension of the value.
namespace OSharp.Data
{
    public static class CheckExtensions
    {
        /// <summary>Throws when <paramref name="value"/> is null.</summary>
        public static void NotNull<T>(this T value, string paramName) => Check.NotNull(value, paramName);
    }
}

namespace JalleLor.Framework.Extensions
{
    public static class StringExtensions
    {
        /// <summary>The text as a quoted SQL identifier or alias, e.g. "名称".</summary>
        public static string Encapsulate(this string name) => "\"" + name?.Replace("\"", "\"\"") + "\"";
    }
}

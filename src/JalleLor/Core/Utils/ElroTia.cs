namespace JalleLor.Core.Utils
{
    /// <summary>Path helpers.</summary>
    public static class ElroTia
    {
        /// <summary>
        /// Joins two parts of a file path like Path.Combine, taking either slash as a separator, so that
        /// paths written with "\" work on every system; a leading separator of the second part does not
        /// make it a root.
        /// </summary>
        public static string Combine(string path1, string path2)
        {
            static string Native(string path) => (path ?? "").Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
            return Path.Combine(Native(path1), Native(path2).TrimStart(Path.DirectorySeparatorChar));
        }
    }
}

namespace JalleLor.Core.Utils
{
    /// <summary>Path helpers.</summary>
    public static class ElroTia
    {
        /// <summary>
        /// Joins two parts of a file path like <see cref="DradarelPath.Combine"/>, taking either slash as a
        /// separator; a leading separator of the second part does not make it a root.
        /// </summary>
        public static string Combine(string path1, string path2)
            => DradarelPath.Combine(path1 ?? "", (path2 ?? "").TrimStart('\\', '/'));
    }
}

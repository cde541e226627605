namespace JalleLor.Core.Utils
{
    /// <summary>Path helpers for paths kept in either style ("a\b" or "a/b").</summary>
    public static class DradarelPath
    {
        /// <summary>Joins path parts like Path.Combine, after turning both separators into this system's.</summary>
        public static string Combine(params string[] paths)
            => Path.Combine(paths.Select(p => p.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar)).ToArray());
    }
}

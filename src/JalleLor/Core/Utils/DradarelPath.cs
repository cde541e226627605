namespace JalleLor.Core.Utils
{
    /// <summary>Path helpers.</summary>
    public static class DradarelPath
    {
        /// <summary>Joins path parts like Path.Combine.</summary>
        public static string Combine(params string[] paths) => Path.Combine(paths);
    }
}

namespace JalleLor.Core.Utils
{
    /// <summary>Path helpers.</summary>
    public static class ElroTia
    {
        /// <summary>Joins two parts of a path; a trailing separator of the second part stays.</summary>
        public static string Combine(string path1, string path2) => Path.Combine(path1, path2);
    }
}

// Stand-in for the OSharp library (not served here): the options of the database context.
using OSharp.Entity;

namespace OSharp.Core.Options
{
    /// <summary>The settings of the program's database context.</summary>
    public class OsharpDbContextOptions
    {
        public DatabaseType DatabaseType { get; set; }
    }
}

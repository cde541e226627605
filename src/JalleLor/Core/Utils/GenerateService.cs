using OSharp.Core.Packs;

namespace JalleLor.Core.Utils
{
    /// <summary>Makes the numbers of new rows: the prefix, the time and a running number.</summary>
    public class GenerateService : IGenerateService
    {
        private static int _sequence;

        public string GetTableNumber(string tableName, string prefix = "")
            => $"{prefix}{DateTime.Now:yyyyMMddHHmmss}{Interlocked.Increment(ref _sequence) % 10000:D4}";
    }

    public class GenerateServicePack : OsharpPack
    {
        public override PackLevel Level => PackLevel.Framework;

        public override IServiceCollection AddServices(IServiceCollection services) => services.AddScoped<IGenerateService, GenerateService>();
    }
}

using Microsoft.EntityFrameworkCore;
using OSharp.Core.Packs;

namespace JalleLor.Framework.Dapper
{
    /// <summary>Reads table names from the model of the database context.</summary>
    public class EFConvertService : IEFConvertService
    {
        private readonly DbContext _context;

        public EFConvertService(DbContext context)
        {
            _context = context;
        }

        public string GetTableName<TEntity>() => _context.Model.FindEntityType(typeof(TEntity))?.GetTableName();
    }

    public class EFConvertServicePack : OsharpPack
    {
        public override PackLevel Level => PackLevel.Framework;

        public override IServiceCollection AddServices(IServiceCollection services) => services.AddScoped<IEFConvertService, EFConvertService>();
    }
}

namespace JalleLor.Framework.Dapper
{
    /// <summary>Turns entity types into the names of their database tables and columns.</summary>
    public interface IEFConvertService
    {
        /// <summary>The table of an entity type.</summary>
        string GetTableName<TEntity>();
    }
}

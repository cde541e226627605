namespace JalleLor.Framework.Dapper
{
    /// <summary>Parses SQL text.</summary>
    public interface ISqlService
    {
    }
}

namespace JalleLor.Framework.Core.WebForm
{
    /// <summary>The types of the fields of an online form.</summary>
    public static class ColumnType
    {
        public const string String = "String";
    }
}

namespace JalleLor.Core.Export
{
    /// <summary>The export of data by a template; handed to the export service, which calls none of its members.</summary>
    public interface IExportHandler
    {
    }

    public class ExportHandler : IExportHandler
    {
    }
}

using JalleLor.Core.Extensions;
using JalleLor.Doc.File.Dtos;
using JalleLor.Doc.File.Entities;
using Mapster;
using OSharp.Core.Packs;
using OSharp.Entity;

namespace JalleLor.Doc.File.Services
{
    /// <summary>
    /// Versioned documents: how files and folders map to the list of a folder and a file to its
    /// history row, and the top-level folders that the file operations start from.
    /// </summary>
    public class DocFilePack : OsharpPack
    {
        public override IServiceCollection AddServices(IServiceCollection services)
        {
            TypeAdapterConfig<HT_DOC_FILE_INFO, FolderFileOutputDto>.NewConfig().Map(d => d.TYPE_FLAG, s => "file");
            TypeAdapterConfig<HT_DOC_FILE_FOLDER, FolderFileOutputDto>.NewConfig().Map(d => d.TYPE_FLAG, s => "folder").Map(d => d.DOC_DESC, s => s.DOC_FOLDER_DESC);
            TypeAdapterConfig<HT_DOC_FILE_INFO, HT_DOC_FILE_HISTORY>.NewConfig().Map(d => d.DOC_CODE, s => s.Id);
            return services;
        }

        /// <summary>Adds "我的文件" (my files) and the flow-chart root when there is no top-level folder yet.</summary>
        public override void UsePack(IServiceProvider provider)
        {
            using IServiceScope scope = provider.CreateScope();
            IRepository<HT_DOC_FILE_FOLDER, string> folders = scope.ServiceProvider.GetRequiredService<IRepository<HT_DOC_FILE_FOLDER, string>>();
            if (!folders.CheckExists(m => m.DOC_PARENT_CODE == "-1"))
            {
                folders.Insert(
                    new HT_DOC_FILE_FOLDER { DOC_FOLDER_DESC = "我的文件", DOC_FOLDER_CAPTION = "我的文件", DOC_FOLDER_FLAG = 0, DOC_PARENT_CODE = "-1", DOC_FOLDER_PATH = @"UploadFiles\Files\我的文件", DOC_CHILD = "100", Show_Order = 1 },
                    new HT_DOC_FILE_FOLDER { DOC_FOLDER_DESC = "流程图", DOC_FOLDER_CAPTION = "流程图", DOC_FOLDER_FLAG = 4, DOC_PARENT_CODE = "-1", DOC_FOLDER_PATH = @"UploadFiles\Files\流程图", DOC_CHILD = "101", Show_Order = 2 });
                folders.UnitOfWork.Commit();
            }
            IsEnabled = true;
        }
    }

    public static class FileInfoQueryExtensions
    {
        /// <summary>The files of a query as output DTOs, each with the path of its folder.</summary>
        public static List<HT_DOC_FILE_INFOOutputDto> ToOutputs(this IQueryable<HT_DOC_FILE_INFO> source)
            => source.ToOutputs<HT_DOC_FILE_INFO, HT_DOC_FILE_INFOOutputDto>(null).ToList();
    }
}

/*
 * Exposes the document folder entity through the shared CRUD base and adds one read endpoint that
 * returns the folder menu as a sorted list of top-level folders.
 */
using JalleLor.Core.Service;
using JalleLor.Doc.File.Dtos;
using JalleLor.Doc.File.Entities;

namespace JalleLor.Application.Doc.File
{ 
	/// <summary>
    /// 文档管理-版本文档管理-文件文件夹管理 服务
    /// </summary>   
	[Description("文档管理-版本文档管理-文件夹管理")]
	[ModuleInfo(Position="File", PositionName="版本文档管理")]
	public class FileFolderApiService : DocApiService<HT_DOC_FILE_FOLDER, HT_DOC_FILE_FOLDERInputDto, HT_DOC_FILE_FOLDEROutputDto, string>
    { 
		/// <summary>
		/// 构造方法注入
		/// </summary>
		public FileFolderApiService(IServiceProvider provider) : base(provider)
		{

		}

		/// <summary>
		/// 获取菜单
		/// </summary>
		/// <returns></returns>
		[HttpPost, ModuleInfo, UnitOfWork, DependOnFunction("Read"), Description("获取菜单")]
		public List<HT_DOC_FILE_FOLDER> GetMenu()
		{
			// Only folders whose parent code is the literal "-1" and whose Stop_Flag is not 1 are
			// returned, read without change tracking and sorted ascending by Show_Order. An empty
			// list comes back when none match.
			return
				Repository.QueryAsNoTracking(x => x.DOC_PARENT_CODE == "-1" && x.Stop_Flag != 1)
                    .OrderBy(q => q.Show_Order).ToList();
		}

	}


}

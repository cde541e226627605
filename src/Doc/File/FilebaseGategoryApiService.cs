using JalleLor.Doc.File.Dtos;
using JalleLor.Doc.File.Entities;

namespace JalleLor.Application.Doc.File
{ 
	/// <summary>
    /// 文档管理-版本文档管理-文件分类管理 服务
    /// </summary>   
	[Description("文档管理-版本文档管理-文件分类管理")]
	[ModuleInfo(Position="File", PositionName="版本文档管理")]
	public class FilebaseGategoryApiService : DocApiService<HT_DOC_FILEBASE_CATEGORY, HT_DOC_FILEBASE_CATEGORYInputDto, HT_DOC_FILEBASE_CATEGORYOutputDto, string>
    { 
		/// <summary>
		/// 构造方法注入
		/// </summary>
		public FilebaseGategoryApiService(IServiceProvider provider) : base(provider)
		{

		}


    }


}

/*
 * A batch of real-time database tags to import under one organization and server.
 * TagPropertyExtention adds checked and disabled flags, with @ escaping the C# keyword checked.
 */
using JalleLor.Framework.Http.Rtdb;

namespace JalleLor.Base.TagInfos.Dtos
{
    /// <summary>要导入位号资料的实时数据库位号</summary>
    public class ImportRtdbTagDto
    {
        public string OrgCode { get; set; }

        public string ServerName { get; set; }

        public List<TagProperty> Tags { get; set; }
    }

    /// <summary>实时数据库位号，带是否已导入的标记</summary>
    public class TagPropertyExtention : TagProperty
    {
        public bool @checked { get; set; }

        public bool disabled { get; set; }
    }
}

/*
 * Exposes document operation log records through the shared DocApiService, using HT_DOC_FILE_LOG
 * with its input and output DTOs and string keys, and adds no members.
 */
using JalleLor.Doc.File.Dtos;
using JalleLor.Doc.File.Entities;
using OSharp.Authorization.Modules;
using System;
using System.ComponentModel;

namespace JalleLor.Application.Doc.File
{
    /// <summary>
    /// 文档系统-文件管理操作日志服务
    /// </summary>
    [ModuleInfo(Position = "File", PositionName = "版本文档管理")]
    [Description("文档管理-版本文档管理-文件操作审计")]
    public class FileLogApiService : DocApiService<HT_DOC_FILE_LOG, HT_DOC_FILE_LOGInputDto, HT_DOC_FILE_LOGOutputDto, string>
    {
        public FileLogApiService(IServiceProvider provider) : base(provider)
        {
        }
    }
}

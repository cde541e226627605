/*
 * Reads a document's version history together with its current version record. ReadHis queries
 * history rows by document code, and queries the document info row whose Id equals that code
 * through a second repository that is resolved from the service provider on each access. It then
 * adjusts the info rows for display and packs both lists into the nested HisInfoOutputDto.
 */
using JalleLor.Core.Extensions;
using JalleLor.Doc.File.Dtos;
using JalleLor.Doc.File.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalleLor.Application.Doc.File
{
    /// <summary>
    /// 文档管理-版本文档管理-文件历史信息管理 服务
    /// </summary>   
    [Description("文档管理-版本文档管理-文件历史信息管理")]
    [ModuleInfo(Position = "File", PositionName = "版本文档管理")]
    public class FileHistoryApiService : DocApiService<HT_DOC_FILE_HISTORY, HT_DOC_FILE_HISTORYInputDto, HT_DOC_FILE_HISTORYOutputDto, string>
    {
        /// <summary>
        /// 文档信息型仓储
        /// </summary>
        protected IRepository<HT_DOC_FILE_INFO, string> HT_DOC_FILE_INFORepository => ServiceProvider.GetService<IRepository<HT_DOC_FILE_INFO, string>>();

        /// <summary>
        /// 构造方法注入
        /// </summary>
        public FileHistoryApiService(IServiceProvider provider) : base(provider)
        {

        }

        /// <summary>
        /// 查询历史以及最新版本
        /// </summary>
        /// <returns></returns>
        [HttpPost, ModuleInfo, UnitOfWork, DependOnFunction("Read"), Description("查询历史以及最新版本")]
        public HisInfoOutputDto ReadHis(string DOC_CODE)
        {
            // With a null or empty code, this DTO is returned as built: his is an empty list and
            // file stays null.
            var hisInfo = new HisInfoOutputDto();
            if (!string.IsNullOrEmpty(DOC_CODE))
            {
                // History rows are matched on DOC_CODE and listed newest first by CreatedTime.
                var his = Repository.QueryAsNoTracking(a => a.DOC_CODE == DOC_CODE).OrderByDescending(b => b.CreatedTime).ToList();
                // The current version is found by matching its primary key Id against the same
                // code that the history rows carry in DOC_CODE.
                var file = HT_DOC_FILE_INFORepository.QueryAsNoTracking(a => a.Id == DOC_CODE).AddLeftJoinProperty().ToList();
                file.ForEach(a =>
                {
                    // The version goes before the last extension. "report.pdf" with DOC_VERSION 3
                    // splits into ["report","pdf"], and the second-to-last part becomes
                    // "report_V3", giving "report_V3.pdf". "a.b.c" becomes "a.b_V3.c", and a name
                    // with no dot such as "readme" becomes "readme_V3". The result is stored in
                    // Memo_Text, so DOC_DESC itself is left as it was.
                    var doc_DESC = a.DOC_DESC.Split(".");
                    if (doc_DESC.Length == 1)
                    {
                        doc_DESC[0] += "_V" + a.DOC_VERSION;
                    }
                    else
                    {
                        doc_DESC[doc_DESC.Length - 2] += "_V" + a.DOC_VERSION;
                    }
                    a.Memo_Text = String.Join(".", doc_DESC);
                    // Empty last-update fields fall back to the creation values, so the latest
                    // version always shows an updater and time. These changes are made on entities
                    // read without tracking.
                    a.LastUpdatedTime = a.LastUpdatedTime == null ? a.CreatedTime : a.LastUpdatedTime;
                    a.LastUpdatedUser = a.LastUpdatedUser == null ? a.CreatedUser : a.LastUpdatedUser;
                    a.LastUpdaterId = a.LastUpdaterId == null ? a.CreatedId : a.LastUpdaterId;
                });
                hisInfo.file = file;
                hisInfo.his = his;
            }

            return hisInfo;
        }

        /// <summary>
        /// 历史以及最新版本信息
        /// </summary>
        public class HisInfoOutputDto
        {
            /// <summary>
            /// 构造函数
            /// </summary>
            public HisInfoOutputDto()
            {
                // Only his is initialised here, so file stays null until ReadHis assigns it.
                his = new List<HT_DOC_FILE_HISTORY>();
            }

            /// <summary>
            /// 历史版本
            /// </summary>
            public List<HT_DOC_FILE_HISTORY> his { get; set; }

            /// <summary>
            /// 最新版本
            /// </summary>
            public List<HT_DOC_FILE_INFO> file { get; set; }
        }

    }
}

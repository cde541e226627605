/*
 * Lists one folder's contents as a single page that mixes files and subfolders, and it also
 * reports duplicate file records. GetFolderFile reads the folder's type and uses it to build one
 * filter for files and one for subfolders. It loads both sets without paging. In "view" mode it
 * swaps unpublished files for their latest published history version. It then attaches favourite
 * details when present, and only after that applies the client's filter group and paging in
 * memory. CheckExists wraps the base existence check and adds the stored record when a duplicate
 * is reported.
 */
using JalleLor.Core.Extensions;
using JalleLor.Doc.File.Dtos;
using JalleLor.Doc.File.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using OSharp.AspNetCore;
using OSharp.AspNetCore.Mvc.Filters;
using OSharp.AspNetCore.UI;
using OSharp.Authorization.Modules;
using OSharp.Data;
using OSharp.Entity;
using OSharp.Filter;
using OSharp.Identity;
using OSharp.Linq;
using OSharp.Mapping;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace JalleLor.Application.Doc.File
{
    /// <summary>
    /// 文档系统-文件管理信息服务
    /// </summary>
    [ModuleInfo(Position = "File", PositionName = "版本文档管理")]
    [Description("文档管理-版本文档管理-文件信息管理")]
    public class FileInfoApiService : DocApiService<HT_DOC_FILE_INFO, HT_DOC_FILE_INFOInputDto, HT_DOC_FILE_INFOOutputDto, string>
    {
        /// <summary>
        /// Each of these repositories is resolved from the service provider every time the property
        /// is read.
        /// </summary>
        protected IRepository<HT_DOC_FILE_FOLDER, string> HT_DOC_FILE_FOLDERRepository => ServiceProvider.GetService<IRepository<HT_DOC_FILE_FOLDER, string>>();
        protected IRepository<HT_SMART_USER_DOC_CON, string> HT_SMART_USER_DOC_CONRepository => ServiceProvider.GetService<IRepository<HT_SMART_USER_DOC_CON, string>>();
        protected IRepository<HT_DOC_FILE_HISTORY, string> HT_DOC_FILE_HISTORYRepository => ServiceProvider.GetService<IRepository<HT_DOC_FILE_HISTORY, string>>();

        public FileInfoApiService(IServiceProvider provider) : base(provider)
        {
        }

        /// <summary>
        /// dto identifies the folder to list, and request carries the client's filter group and
        /// page condition for the merged result.
        /// </summary>
        public class RequestBody
        {
            public HT_DOC_FILE_FOLDERInputDto dto { set; get; }
            public PageRequest request { set; get; }
            /// <summary>
            /// 操作类型区分是查看(view)还是其余操作
            /// </summary>
            public string requestType { set; get; }
        }

        /// <summary>
        /// 查询文件夹下的子文件夹或者文件
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [UnitOfWork]
        [DependOnFunction("Read")]
        [DependOnFunction("ReadHis", Area = "Doc", Controller = "FileHistory")]
        [DependOnFunction("Read", Area = "Doc", Controller = "FileHistory")]
        [Description("查询文件夹下的子文件夹或者文件")]
        public PageData<FolderFileOutputDto> GetFolderFile(RequestBody body)
        {
            // A missing request is replaced here because its FilterGroup and PageCondition are
            // read at the end of the method.
            if (body.request == null)
            {
                body.request = new PageRequest();
            }

            // Sorts by DOC_DESC ascending as the default order for the final merged page.
            body.request.AddDefaultSortCondition(new SortCondition[]
            {
                new SortCondition("DOC_DESC", global::System.ComponentModel.ListSortDirection.Ascending)
            });
            if (body.dto == null)
            {
                // With no folder given, the method lists the root folder described as "我的文件" whose
                // parent code is "-1".
                body.dto = HT_DOC_FILE_FOLDERRepository.QueryAsNoTracking(a => a.DOC_FOLDER_DESC == "我的文件" && a.DOC_PARENT_CODE == "-1").FirstOrDefault().MapTo<HT_DOC_FILE_FOLDERInputDto>();
            }
            var user = ServiceProvider.GetCurrentUser();
            int userId = user.Identity.GetUserId<int>();//当前用户
            var orgCode = user.Identity.GetOrgCode();
            //文件夹下的文件

            Expression<Func<HT_DOC_FILE_INFO, bool>> filterFile = a => a.DOC_FOLDER_CODE == body.dto.Id && a.Stop_Flag != 1;
            //文件夹下的文件夹
            Expression<Func<HT_DOC_FILE_FOLDER, bool>> filterFolder = a => a.DOC_PARENT_CODE == body.dto.Id && a.Stop_Flag != 1;
            //收藏文件
            List<HT_SMART_USER_DOC_CON> smarts = new List<HT_SMART_USER_DOC_CON>();
            //文件夹类型以库中文件夹为准（收藏等虚拟文件夹不在库中）
            switch (HT_DOC_FILE_FOLDERRepository.QueryAsNoTracking(a => a.Id == body.dto.Id).Select(a => (int?)a.DOC_FOLDER_FLAG).FirstOrDefault() ?? body.dto.DOC_FOLDER_FLAG)
            {
                // Personal folders show only files and subfolders that the current user created.
                case 0://我的文档
                    filterFile = filterFile.Compose(s => s.CreatedId == userId, Expression.AndAlso); //创建人为自己
                    filterFolder = filterFolder.Compose(s => s.CreatedId == userId, Expression.AndAlso); //创建人为自己
                    break;
                // Organisation folders show subfolders of the user's organisation, and files of
                // that organisation that are published or were created by the user.
                case 1://机构文档
                    filterFile = filterFile.Compose(s => s.ORG_CODE == orgCode && (s.DOC_PUBLISH_FLAG == 1 || s.CreatedId == userId), Expression.AndAlso); //结构内 &已发布 || 创建人为自己
                    filterFolder = filterFolder.Compose(s => s.ORG_CODE == orgCode, Expression.AndAlso); //结构内
                    break;
                // The default folder puts no limit on subfolders beyond the parent, and shows
                // files the user created or that are published.
                case -1://默认文件夹
                    filterFile = filterFile.Compose(s => s.CreatedId == userId || s.DOC_PUBLISH_FLAG == 1, Expression.AndAlso); //创建人为自己 || 已发布
                    break;
                // Favourites drop the parent-folder condition. File favourites match on DOC_CODE,
                // and folder favourites match on DOC_FOLDER_CODE.
                case 3://收藏文档
                    smarts = HT_SMART_USER_DOC_CONRepository.QueryAsNoTracking(a => a.USERID == userId).ToList();
                    var files = smarts.Where(a => a.CON_FLAG == "file").Select(b => b.DOC_CODE).ToList();
                    var folders = smarts.Where(a => a.CON_FLAG == "folder").Select(b => b.DOC_FOLDER_CODE).ToList();
                    filterFile = s => files.Contains(s.Id) && s.Stop_Flag != 1;
                    filterFolder = s => folders.Contains(s.Id) && s.Stop_Flag != 1;
                    break;
                // Any other folder type is limited to the current user's own items, the same as
                // personal folders.
                default://其他类型仅限本人创建
                    filterFile = filterFile.Compose(s => s.CreatedId == userId, Expression.AndAlso); //创建人为自己
                    filterFolder = filterFolder.Compose(s => s.CreatedId == userId, Expression.AndAlso); //创建人为自己
                    break;
            }

            // Every matching file is loaded here, because paging has to happen after files and
            // folders are merged.
            var folderFiles = Repository.QueryAsNoTracking(filterFile).ToOutputs<HT_DOC_FILE_INFO, FolderFileOutputDto>(new PageRequest()).ToList();
            // In view mode only published content may appear, so unpublished files are resolved
            // against their history.
            if (folderFiles.Count>0 && body.requestType == "view")
            {
                // Pairs each loaded file with its history rows whose DOC_CODE equals the file's
                // Id.
                var fileHistories = folderFiles.GroupJoin(HT_DOC_FILE_HISTORYRepository.QueryAsNoTracking(), file => file.Id, his => his.DOC_CODE, (file, his) => new { file, his });
                fileHistories.ToList().ForEach(o =>
                {
                    // For example, an unpublished file with published history versions 1 and 2
                    // takes version 2's path and version and is marked published.
                    if (o.file.DOC_PUBLISH_FLAG == 0)
                    {
                        var data = o.his.Where(h => h.DOC_PUBLISH_FLAG == 1).OrderByDescending(h => h.DOC_VERSION).FirstOrDefault();
                        if (data != null)
                        {
                            o.file.DOC_PATH = data.DOC_PATH;
                            o.file.DOC_PUBLISH_FLAG = 1;
                            o.file.DOC_VERSION = data.DOC_VERSION;
                        }
                    }
                });
                // The files edited above are the same objects that this re-enumeration returns.
                // Files still unpublished, because they have no published history, are dropped
                // here.
                folderFiles = fileHistories.Select(t => t.file).Where(a => a.DOC_PUBLISH_FLAG == 1).ToList();
            }

            // Subfolders are also loaded without paging and mapped to the same output DTO, so the
            // two sets can be combined.
            var subFolders = HT_DOC_FILE_FOLDERRepository.QueryAsNoTracking(filterFolder).ToOutputs<HT_DOC_FILE_FOLDER, FolderFileOutputDto>(new PageRequest()).ToList();
            // Files come first, followed by subfolders.
            var folderFilesAll = folderFiles.Concat(subFolders).ToList();

            IQueryable<FolderFileOutputDto> queryFile;
            // smarts is filled only for favourite folders, so for other types this branch is
            // skipped.
            if (smarts.Count > 0 && folderFilesAll.Count() > 0)
            {
                // This is an inner join. It keeps only items whose Id equals a favourite's
                // DOC_CODE, and it copies that favourite's creation time and Id onto the item.
                queryFile = folderFilesAll.Join(smarts, folderFile => folderFile.Id, smart => smart.DOC_CODE, (folderFile, smart) => new { folderFile, smart })
                          .Select(c => { FolderFileOutputDto a = c.folderFile; a.COLLECT_DATE = c.smart.CreatedTime; a.COLLECT_ID = c.smart.Id; return a; }).AsQueryable();
            }
            else
            {
                // Without favourites, the merged list is filtered and paged as it is.
                queryFile = folderFilesAll.AsQueryable();
            }

            //查询过滤
            Expression<Func<FolderFileOutputDto, bool>> queryExpression = ServiceProvider.GetService<IFilterService>().GetExpression<FolderFileOutputDto>(body.request.FilterGroup);
            //获得查询结果
            FolderFileOutputDto[] entities = queryFile.Where(queryExpression, body.request.PageCondition, out int total).ToArray();

            // total comes from the filtered, paged query above, and entities holds only the
            // current page.
            return new PageResult<FolderFileOutputDto>(entities, total).ToPageData();
        }

        /// <summary>
        /// Adds no behaviour and defers entirely to the base paged read.
        /// </summary>
        public override PageData<HT_DOC_FILE_INFOOutputDto> Read(PageRequest request)
        {
            return base.Read(request);
        }

        /// <summary>
        /// Returns the base existence result. When that result reports a duplicate, the first
        /// stored record matching the same filter group is added as its Data.
        /// </summary>
        public override async Task<AjaxResult> CheckExists(FilterGroup filterGroup)
        {
            Check.NotNull(filterGroup, nameof(filterGroup));
            OperationResult result = await CheckDataExistsInDBAsync(filterGroup);
            // The duplicate case is detected by exact message text, so any other message returns
            // the result without loading a record.
            if (result.Message == "指定参数的数据已存在")
            {
                Expression<Func<HT_DOC_FILE_INFO, bool>> queryExpression = FilterService.GetExpression<HT_DOC_FILE_INFO>(filterGroup);
                HT_DOC_FILE_INFO existing = Repository.QueryAsNoTracking(queryExpression).FirstOrDefault();
                result.Data = existing;
            }
            return result.ToAjaxResult(true);
        }
    }
}

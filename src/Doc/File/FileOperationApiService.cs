/*
 * Serves the document-management endpoints that keep files and folders under the web root in step
 * with their database rows: upload with version history, Excel preview, download as a file or zip,
 * copy, rename, move, folder creation, favourites, delete, index-file marking and generation of
 * organisation flow-chart folders. Each endpoint resolves repositories from the service provider
 * on demand and builds absolute paths from UploadBase plus the relative DOC_PATH or
 * DOC_FOLDER_PATH stored in rows. Most endpoints change the file system first and then write the
 * matching rows. Several paths built from request values are checked with IsUnderFolder before
 * use. Folder hierarchy is held in DOC_CHILD prefix strings, which rename, move and delete query
 * by prefix and which GenerateChild rebuilds.
 */
using System;
using System.Linq;
using JalleLor.Core;
using JalleLor.Core.Extensions;
using JalleLor.BasicManage.Entities;
using JalleLor.BasicManage.Dtos;
using JalleLor.Doc.File.Entities;
using JalleLor.Doc.File.Dtos;
using JalleLor.Doc.File.Services;

using OSharp.AspNetCore.UI;
using OSharp.Mapping;
using OSharp.Entity;
using System.ComponentModel;
using OSharp.Authorization.Modules;
using OSharp.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Http;
using System.IO;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using JalleLor.Core.Utils;
using System.Collections.Generic;
using OSharp.Data;
using OSharp.Identity;
using System.Threading.Tasks;
using JalleLor.Application.Base;
using System.Security.Claims;
using System.Diagnostics;
using OSharp.Filter;
using System.Security.Principal;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Checksum;
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;

namespace JalleLor.Application.Doc.File
{
    /// <summary>
        /// 文档文件操作服务接口
        /// </summary>
    [ModuleInfo(Position = "File", PositionName = "版本文档管理")] 
    [Description("文档管理-版本文档管理-文件操作")]

    public class FileOperationApiService : DocDynamicApiService
    {
        /// <summary>
        /// Used only by CreateOrgFlow to read every organisation.
        /// </summary>
        private OrganizationApiService orgService;
        /// <summary>
        /// Captured once in the constructor; CurrentUser reads it, while Copy, Rename and Move
        /// fetch a fresh principal from the provider instead.
        /// </summary>
        public ClaimsPrincipal principal;
        /// <summary>
        /// 文件上传根目录
        /// </summary>
        private readonly string folderPath = @"UploadFiles\Files\";
        /// <summary>
        /// 文件上传历史目录
        /// </summary>

        private readonly string uploadHistoryPath = @"UploadFiles\Files\History\";
        /// <summary>
        /// 临时文件路径
        /// </summary>
        private readonly string folderTempPath = @"UploadFiles\Files\Temp\";

        /// <summary>
        /// Rebuilds DOC_CHILD values from DOC_PARENT_CODE after folders are created or moved; it is
        /// given the two property names as strings.
        /// </summary>
        private IGenerateService _generateService;

        /// <summary>
        /// 上传根目录地址 = 静态文件目录地址 + 文件上传地址
        /// </summary>
        private readonly IWebHostEnvironment hostingEnvironment;
      
        /// <summary>
        /// Absolute root that every stored relative path is joined to. The relative constants above
        /// use backslash separators, so they are joined as they stand.
        /// </summary>
        private string UploadBase
        {
            // When WebRootPath is blank it is filled in on the shared environment object, so every
            // later read, here or elsewhere, sees ContentRootPath plus "wwwroot".
            get
            {
                if (string.IsNullOrWhiteSpace(hostingEnvironment.WebRootPath))
                {
                    hostingEnvironment.WebRootPath = DradarelPath.Combine(hostingEnvironment.ContentRootPath, "wwwroot");
                }
                return hostingEnvironment.WebRootPath;
            }
        }
        /// <summary>
        /// All four dependencies come from the container; the current user is resolved here once
        /// for the lifetime of this service instance.
        /// </summary>
        public FileOperationApiService(IServiceProvider provider,
            IGenerateService generateService,
            IWebHostEnvironment environment,
            OrganizationApiService _orgService) : base(provider)
        {
            _generateService = generateService;
            hostingEnvironment = environment;
            orgService = _orgService;
            principal = provider.GetCurrentUser();
        }

        /// <summary>
        /// Exposes the identity captured at construction; GetUserId, GetNickName and GetOrgCode are
        /// read from it in Upload, CreateFolder and Collect.
        /// </summary>
        public IIdentity CurrentUser
        {
            get { return principal.Identity; }
        }
        /// <summary>
        /// 获取 机构仓储
        /// </summary>
        protected IRepository<Organization, string> OrganizationRepository => ServiceProvider.GetService<IRepository<Organization, string>>();
        /// <summary>
        /// 获取 文档文件_文档信息表仓储
        /// </summary>
        protected IRepository<HT_DOC_FILE_INFO, string> HT_DOC_FILE_INFORepository => ServiceProvider.GetService<IRepository<HT_DOC_FILE_INFO, string>>();

        /// <summary>
        /// 获取 文档文件_文档文件夹表仓储
        /// </summary>
        protected IRepository<HT_DOC_FILE_FOLDER, string> HT_DOC_FILE_FOLDERRepository => ServiceProvider.GetService<IRepository<HT_DOC_FILE_FOLDER, string>>();

        /// <summary>
        /// 获取 文档文件_个人常用档仓储
        /// </summary>
        protected IRepository<HT_SMART_USER_DOC_CON, string> HT_SMART_USER_DOC_CONRepository => ServiceProvider.GetService<IRepository<HT_SMART_USER_DOC_CON, string>>();

        /// <summary>
        /// 获取 文档文件_文档文件历史表仓储
        /// </summary>
        protected IRepository<HT_DOC_FILE_HISTORY, string> HT_DOC_FILE_HISTORYRepository => ServiceProvider.GetService<IRepository<HT_DOC_FILE_HISTORY, string>>();




        /// <summary>
        /// 文件上传
        /// </summary>
        /// <returns></returns>
        [ModuleInfo]
        [UnitOfWork]
        [Description("上传文件")]
        [HttpPost]
        [DependOnFunction("GetMenu", Controller = "FileFolder")]
        [DependOnFunction("Read", Controller = "FileFolder")]
        [DependOnFunction("GetFolderFile", Controller = "FileInfo")]
        [DependOnFunction("Read", Controller = "FilebaseGategory")]
        public async Task<AjaxResult> Upload(string DOC_FOLDER_CODE, IFormFile file, string uploadType = "normal", string rename = "")
        {
            #region 设置成上传到根目录下UploadFiles文件夹
            // Both a folder id and a file are required; otherwise the method falls through to the
            // generic failure result at the end.
            if (!string.IsNullOrEmpty(DOC_FOLDER_CODE) && file != null)
            {
                // Ids of the affected rows, returned to the caller as the success payload.
                List<string> ids = new List<string>();
                //通过 文件夹Id获取相对路径
                var folderInfo = HT_DOC_FILE_FOLDERRepository.QueryAsNoTracking().Where(a => a.Id == DOC_FOLDER_CODE).FirstOrDefault();
                // Target directory is the folder row's stored path under UploadBase; it is created
                // on demand just below.
                string folder = DradarelPath.Combine(UploadBase, folderInfo.DOC_FOLDER_PATH);
                //文件存储文件名还是设置为真实文件名。
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder); //创建这个目录
                }
                // The client-supplied file name is used as is, so the check below rejects names
                // such as "..\x.txt" that would resolve outside the folder.
                var filePath = DradarelPath.Combine(folder, file.FileName);
                // Containment check before anything is written; a name that escapes the folder
                // ends the request with an error.
                if (!IsUnderFolder(folder, filePath))
                {
                    return new AjaxResult("操作失败", AjaxResultType.Error);
                }
                // Set only just before the stream is opened, so the catch block deletes a file on
                // disk only when this request reached the write step.
                bool written = false;
                try
                {
                    // New rows to insert after the bytes are written; it stays empty in the update
                    // and overwrite branches, which work on an existing row.
                    List<HT_DOC_FILE_INFO> insertList = new List<HT_DOC_FILE_INFO>();
                    // The three upload modes only matter when a file of that name already exists;
                    // otherwise the else branch creates a fresh row with version 1.0.0.
                    if (global::System.IO.File.Exists(filePath))
                    {
                        // "newFile" keeps the existing file and stores the upload under a new
                        // name: the rename value when given, else the original name with the
                        // current tick count appended to the part before the extension.
                        if (uploadType == "newFile")
                        {
                            // Provisional path; it is replaced below once newName is known.
                            filePath = DradarelPath.Combine(folder, string.IsNullOrWhiteSpace(rename) ? file.FileName : rename);
                            var newName = "";
                            //改名 及后缀
                            var nameParts = new List<string>();
                            // Example without rename: "report.docx" splits into ["report","docx"],
                            // the second-to-last part gets the ticks, giving "report<ticks>.docx";
                            // a name with no dot, such as "README", becomes "README<ticks>".
                            if (string.IsNullOrWhiteSpace(rename))
                            {
                                // DateTime.Now.Ticks makes the generated name distinct for uploads
                                // that are not in the same tick.
                                var ticks = DateTime.Now.Ticks.ToString();
                                nameParts = file.FileName.Split(".").ToList();
                                if (nameParts.Count == 1)
                                {
                                    newName = nameParts[0] + ticks;
                                }
                                else
                                {
                                    // Only the segment before the last dot is changed, so
                                    // "a.b.txt" becomes "a.b<ticks>.txt".
                                    nameParts[nameParts.Count - 2] = nameParts[nameParts.Count - 2] + ticks;
                                    newName = string.Join(".", nameParts);
                                }
                            }
                            else
                            {
                                newName = rename;
                                // Splitting the rename value feeds DOC_POSTFIX below, so the
                                // stored extension follows the new name rather than the uploaded
                                // one.
                                nameParts = newName.Split(".").ToList();
                            }
                            //修改服务器上文件名
                            filePath = DradarelPath.Combine(UploadBase, folder, newName);
                            // The rename value comes from the request, so the final path is
                            // checked against the folder again.
                            if (!IsUnderFolder(folder, filePath))
                            {
                                return new AjaxResult("操作失败", AjaxResultType.Error);
                            }
                            //修改本地库信息
                            HT_DOC_FILE_INFO info = new HT_DOC_FILE_INFO
                            {
                                DOC_FOLDER_CODE = folderInfo.Id,
                                DOC_CATEGORY_CODE = folderInfo.DOC_CATEGORY_CODE,
                                DOC_POSTFIX = nameParts.Count == 1 ? "" : "." + nameParts[nameParts.Count - 1],
                                DOC_VERSION = "1.0.0",
                                DOC_DESC = newName,
                                DOC_PUBLISH_FLAG = folderInfo.DOC_FOLDER_FLAG == 0 ? 1 : 0,
                                ORG_CHILD = folderInfo.ORG_CHILD,
                                ORG_DESC = folderInfo.ORG_DESC,
                                ORG_CODE = folderInfo.ORG_CODE,
                            };
                            // The row is inserted only after the bytes are written successfully
                            // further down.
                            insertList.Add(info);
                        }
                        else if (uploadType == "update")
                        {
                            // "update" versions the existing document: the current file is moved
                            // into the history tree under a versioned name, the row's version is
                            // bumped, and the upload then overwrites the original path.
                            var info = HT_DOC_FILE_INFORepository.QueryAsNoTracking(a => a.DOC_FOLDER_CODE == DOC_FOLDER_CODE && a.DOC_DESC == file.FileName).AddLeftJoinProperty().FirstOrDefault();
                            //生成上一次的历史版本
                            var oldfilepath = DradarelPath.Combine(UploadBase, info.DOC_PATH, info.DOC_DESC);
                            // History keeps the same relative layout: a DOC_PATH under
                            // "UploadFiles\Files\" maps to the same subpath under
                            // "UploadFiles\Files\History\".
                            var newPath = info.DOC_PATH.Replace(folderPath, uploadHistoryPath);

                            // The history row is a copy of the current row; clearing Id makes it
                            // insert as a new row rather than under the document's key.
                            var filehis = info.MapTo<HT_DOC_FILE_HISTORY>();
                            filehis.Id = null;
                            filehis.DOC_PATH = newPath;
                            filehis.CreatedTime = DateTime.Now;
                            // GetUserId is read as a string and converted, so a non-numeric user
                            // id makes this throw and the catch block returns the error.
                            filehis.CreatedId = Convert.ToInt32(CurrentUser.GetUserId());
                            filehis.CreatedUser = CurrentUser.GetNickName();
                            //历史文件夹  
                            newPath = DradarelPath.Combine(UploadBase, newPath);
                            if (!Directory.Exists(newPath))
                            {
                                Directory.CreateDirectory(newPath); //创建这个目录
                            }
                            //处理改名
                            var fileInfos = filehis.DOC_DESC.Split(".");
                            // Version suffix goes before the extension: "report.docx" at version
                            // 1.0.0 becomes "report_V1.0.0.docx"; a name without a dot gets the
                            // suffix at its end.
                            if (fileInfos.Length == 1)
                            {
                                fileInfos[0] = fileInfos[0] + "_V" + filehis.DOC_VERSION;
                            }
                            else
                            {
                                fileInfos[fileInfos.Length - 2] = fileInfos[fileInfos.Length - 2] + "_V" + filehis.DOC_VERSION;
                            }
                            filehis.DOC_DESC = String.Join(".", fileInfos);
                            var hisSavePath = DradarelPath.Combine(newPath, filehis.DOC_DESC);
                            // An existing history file of the same version stops the update, so an
                            // earlier snapshot is never overwritten.
                            if (!global::System.IO.File.Exists(hisSavePath))
                            {
                                // Moves the current file out of the way before the new upload is
                                // written to the original path.
                                global::System.IO.File.Move(oldfilepath, hisSavePath);

                                info.LastUpdatedTime = DateTime.Now;
                                info.LastUpdatedUser = CurrentUser.GetNickName();
                                info.LastUpdaterId = Convert.ToInt32(CurrentUser.GetUserId());
                                //更改版本号及是否需要审核
                                info.DOC_VERSION = GetVersion(info.DOC_VERSION);
                                info.DOC_PUBLISH_FLAG = 0;
                                HT_DOC_FILE_INFORepository.Update(info);
                                //保存上版本信息
                                HT_DOC_FILE_HISTORYRepository.Insert(filehis);
                                ids.Add(info.Id);
                            }
                            else
                            {
                                return new AjaxResult("操作失败,历史文件已存在", AjaxResultType.Error);
                            }

                        }
                        else
                        {
                            // Any other mode overwrites the existing file in place and reports the
                            // existing row's id without changing it.
                            HT_DOC_FILE_INFO info = HT_DOC_FILE_INFORepository.QueryAsNoTracking(a => a.DOC_FOLDER_CODE == DOC_FOLDER_CODE && a.DOC_DESC == file.FileName).FirstOrDefault();
                            ids.Add(info.Id);
                        }
                    }
                    else
                    {
                        // New documents take their organisation from the current user rather than
                        // from the folder, unlike the newFile branch.
                        string orgCode = CurrentUser.GetOrgCode();
                        var org = OrganizationRepository.QueryAsNoTracking(a => a.OrgCode == orgCode).FirstOrDefault();
                        HT_DOC_FILE_INFO info = new HT_DOC_FILE_INFO
                        {
                            DOC_FOLDER_CODE = folderInfo.Id,
                            DOC_CATEGORY_CODE = folderInfo.DOC_CATEGORY_CODE,
                            DOC_POSTFIX = file.FileName.Split(".").Length == 1 ? "" : "." + file.FileName.Split(".").LastOrDefault(),
                            DOC_VERSION = "1.0.0",
                            DOC_DESC = file.FileName,
                            DOC_PUBLISH_FLAG = folderInfo.DOC_FOLDER_FLAG == 0 ? 1 : 0,

                            ORG_CHILD = org?.OrgChild,
                            ORG_DESC = org?.OrgDesc,
                            ORG_CODE = orgCode,
                        };
                        insertList.Add(info);
                    }
                    //到这里才开始生成文件
                    written = true;
                    // FileMode.Create truncates an existing file, which is how the update and
                    // overwrite modes replace the content.
                    using (var stream = new FileStream(filePath, FileMode.Create))
                    {
                        await file.CopyToAsync(stream);
                    }
                    if (insertList.Count > 0)
                    {
                        // Inserted after the write so that a failed write leaves no row; the ids
                        // are read back after insert so that the generated keys are returned.
                        await HT_DOC_FILE_INFORepository.InsertAsync(insertList.ToArray());
                        ids = insertList.Select(x => x.Id).ToList();
                    }
                }
                catch (Exception ex)
                {
                    // Removes a partly or fully written file when the write or the insert throws.
                    if (written && global::System.IO.File.Exists(filePath))
                    {
                        global::System.IO.File.Delete(filePath);
                    }

                    return new AjaxResult("发生异常：" + ex.Message, AjaxResultType.Error);
                }

                // Success carries the list of affected row ids as its data.
                return new AjaxResult("操作成功", AjaxResultType.Success, ids);
            }
            return new AjaxResult("操作失败", AjaxResultType.Error);
            #endregion

        }

        /// <summary>
        /// 预览Excel
        /// </summary>
        /// <returns></returns>
        [ModuleInfo]
        [Description("预览Excel文件")]
        [HttpPost]
        public AjaxResult PreviewExcel(HT_DOC_FILE_INFOInputDto fileInfo)
        {

            // Source path is built from the DTO values sent by the client, which is why both paths
            // are checked under the documents root below.
            string excelFile = DradarelPath.Combine(UploadBase, fileInfo.DOC_PATH, fileInfo.DOC_DESC);
            // Example: DOC_DESC "plan.xlsx", DOC_POSTFIX ".xlsx", DOC_VERSION "1.0.2" gives
            // "plan1.0.2.html" beside the source. Replace acts on every occurrence of the postfix
            // in the full path, not only the end.
            var htmlFile = excelFile.Replace(fileInfo.DOC_POSTFIX, $"{fileInfo.DOC_VERSION}.html");
            // Both paths must lie under UploadBase plus "UploadFiles\Files\"; a failing check is
            // reported as a missing file.
            string documentsRoot = DradarelPath.Combine(UploadBase, folderPath);
            if (!IsUnderFolder(documentsRoot, excelFile) || !IsUnderFolder(documentsRoot, htmlFile))
            {
                return new AjaxResult("物理文件不存在，请联系管理员", AjaxResultType.Error);
            }

            //逻辑判断文件是否存在
            if (global::System.IO.File.Exists(excelFile))
            {
                // An HTML file already produced for this version is reused; conversion only runs
                // when it is absent.
                if (!global::System.IO.File.Exists(htmlFile))
                {
                    // These characters would break out of the double-quoted arguments or be
                    // expanded by cmd.exe, so any path containing one is refused before the
                    // command is built.
                    var unsafeChars = new[] { '"', '%', '\r', '\n' };
                    if (excelFile.IndexOfAny(unsafeChars) >= 0 || htmlFile.IndexOfAny(unsafeChars) >= 0)
                    {
                        return new AjaxResult("转换预览失败", AjaxResultType.Error);
                    }
                    // The command line is the quoted converter path under ContentRootPath followed
                    // by the quoted source and target paths.
                    var strCmd = new global::System.Text.StringBuilder();
                    strCmd.Append($"\"{hostingEnvironment.ContentRootPath}\\controls\\OfficeTools\\OfficeTools.exe\" ");
                    strCmd.Append("\"{0}\" ");
                    strCmd.Append("\"{1}\" ");
                    var cmd = strCmd.ToString();
                    // The paths are placed with string.Format after the format text is fixed, so
                    // braces in the converter path portion would be read as placeholders.
                    cmd = string.Format(cmd, excelFile, htmlFile);
                    try
                    {
                        // Sends the converter command, then "exit 0" so that the cmd.exe session
                        // ends and ExecBatCommand's WaitForExit returns.
                        ExecBatCommand(new Action<Action<string>>(p =>
                        {
                            p(cmd);
                            p("exit 0");
                        }));
                    }
                    catch (Exception ex)
                    {
                        // Only exceptions from starting or driving cmd.exe land here; a converter
                        // that runs but produces no HTML is not detected, and the success result
                        // is still returned.
                        Logger.LogError(ex, "转换预览失败");
                        return new AjaxResult("转换预览失败",AjaxResultType.Error);
                    }
                }
            }
            else
            {
                return new AjaxResult("物理文件不存在，请联系管理员",AjaxResultType.Error);
            }
            // Stripping UploadBase turns the absolute HTML path into a web-relative path for the
            // client.
            return new AjaxResult("转换成功",AjaxResultType.Success, htmlFile.Replace(UploadBase, ""));
        }

        /// <summary>
        /// Returns a string rather than an AjaxResult: on success a JSON-serialised relative path
        /// (quoted), on failure a plain message or the exception text, so the caller must tell the
        /// two apart.
        /// </summary>
        [ModuleInfo]
        [UnitOfWork]
        [Description("下载文件")]
        [HttpPost]
        public string Download(string[] ids, bool isFile = true)
        {
            try
            {
                // Null or empty input is rejected before any query.
                if (ids == null || ids.Length == 0) { return "操作错误！"; }
                var fileName = "";
                var updateState = false;
                // Folder download: the first matching folder with DOC_BELONG_FLAG 0 is zipped as a
                // whole into the temp directory.
                if (!isFile)
                {
                    // Temp folder is created on first use for both zip branches.
                    if (!Directory.Exists(DradarelPath.Combine(UploadBase, folderTempPath)))
                    {
                        Directory.CreateDirectory(DradarelPath.Combine(UploadBase, folderTempPath)); //创建这个目录
                    }
                    // Only one folder is zipped even when several ids are sent; if none matches,
                    // the dereference below throws and the exception text is returned.
                    var folder = HT_DOC_FILE_FOLDERRepository.QueryAsNoTracking(a => ids.Contains(a.Id)).Where(a => a.DOC_BELONG_FLAG == 0).FirstOrDefault();
                    var ticks = DateTime.Now.Ticks.ToString();
                    // Tick count makes each temp zip name distinct; nothing here removes earlier
                    // zips.
                    fileName = folderTempPath + ticks + ".zip";
                    ZipFolder(DradarelPath.Combine(UploadBase, folder.DOC_FOLDER_PATH), DradarelPath.Combine(UploadBase, fileName));
                }
                else
                {
                    //只有一个文件
                    if (ids.Length == 1)
                    {
                        // Single file: the existing file is served directly from its stored
                        // location without zipping.
                        var fileInfo = HT_DOC_FILE_INFORepository.QueryAsNoTracking(c => ids[0] == c.Id).Where(a => a.DOC_BELONG_FLAG == 0).AddLeftJoinProperty().FirstOrDefault();
                        if (global::System.IO.File.Exists(DradarelPath.Combine(UploadBase, fileInfo.DOC_PATH, fileInfo.DOC_DESC)))
                        {
                            // Relative path under UploadBase, returned for the client to fetch.
                            fileName = DradarelPath.Combine(fileInfo.DOC_PATH, fileInfo.DOC_DESC);
                        }
                        else
                        {
                            return "操作错误！";
                        }
                    }
                    else if (ids.Length > 1)
                    {
                        if (!Directory.Exists(DradarelPath.Combine(UploadBase, folderTempPath)))
                        {
                            Directory.CreateDirectory(DradarelPath.Combine(UploadBase, folderTempPath)); //创建这个目录
                        }
                        // Several files are always zipped, with each entry named by DOC_DESC so
                        // that stored names without an extension come out as stored.
                        List<string> idList = new List<string>(ids);
                        //目标文件的全路径名
                        List<string> targetFile = new List<string>();
                        //目标文件的文件名，但真实文件名不一样--解决无后缀时
                        List<string> realFile = new List<string>();
                        var ticks = DateTime.Now.Ticks.ToString();
                        // Rows not matching DOC_BELONG_FLAG 0 are dropped silently; an empty
                        // result ends with a failure message.
                        var files = HT_DOC_FILE_INFORepository.QueryAsNoTracking(c => (idList.Contains(c.Id))).Where(a => a.DOC_BELONG_FLAG == 0).ToOutputs();
                        if (files == null || files.Count == 0)
                        {
                            return "下载失败";
                        }
                        foreach (var file in files)
                        {
                            //没办法解决真实文件名；只好依次添加。最后再压包
                            string savePath = DradarelPath.Combine(UploadBase, file.DOC_PATH, file.DOC_DESC);
                            targetFile.Add(savePath);
                            realFile.Add(file.DOC_DESC);
                        }
                        string tempPath = folderTempPath + ticks + ".zip";
                        // targetFile and realFile are filled in the same loop, so index i of each
                        // refers to the same document; level 9 is the highest compression.
                        ZipFileMain(targetFile.ToArray(), realFile.ToArray(), DradarelPath.Combine(UploadBase, tempPath), 9);
                        fileName = tempPath;
                    }
                }


                // fileName stays empty only if none of the branches set it.
                if (!string.IsNullOrWhiteSpace(fileName))
                {
                    //这种方式更好通过Ajax方式来提交气泡消息反馈
                    return JsonConvert.SerializeObject(fileName);
                }
                return "操作失败";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// 复制
        /// </summary>
        /// <returns></returns>
        [ModuleInfo]
        [UnitOfWork]
        [Description("复制文件")]
        [HttpPost]
        public AjaxResult Copy(string[] ids)
        {
            // A fresh principal is read here instead of the one captured in the constructor.
            var principal = ServiceProvider.GetCurrentUser();
            int userId = principal.Identity.GetUserId<int>();
            string userName = principal.Identity.GetNickName();
            // An empty array is refused; a null array would throw here.
            if (ids.Length == 0)
            {
                return new AjaxResult("无可操作对象", AjaxResultType.Error);
            }

            // Only rows that exist are copied; unknown ids are ignored.
            var fileInfos = HT_DOC_FILE_INFORepository.QueryAsNoTracking(a => ids.Contains(a.Id)).ToOutputs().ToList();

            List<HT_DOC_FILE_INFO> newFileList = new List<HT_DOC_FILE_INFO>();
            if (fileInfos != null)
            {
                fileInfos.ForEach(file =>
                {
                    // Base name is the description without its last dot segment, for example
                    // "plan.v2.xlsx" gives "plan.v2"; a name without a dot keeps its full text.
                    var catNames = file.DOC_DESC.Split(".").ToList();
                    if (catNames.Count > 1)
                    {
                        catNames.RemoveAt(catNames.Count - 1);
                    }
                    // The copy is "<base>_复制<DOC_POSTFIX>" in the same directory as the source, so
                    // "plan.v2.xlsx" becomes "plan.v2_复制.xlsx".
                    var newName = string.Join(".", catNames) + "_复制" + file.DOC_POSTFIX;
                    var savePath = DradarelPath.Combine(UploadBase, file.DOC_PATH, newName);
                    FileInfo source = new FileInfo(DradarelPath.Combine(UploadBase, file.DOC_PATH, file.DOC_DESC));

                    // Clearing Id lets the mapped entity insert as a new row instead of colliding
                    // with the source row.
                    file.Id = null;
                    file.DOC_DESC = newName;
                    file.CreatedId = userId;
                    file.CreatedUser = userName;
                    file.CreatedTime = DateTime.Now;
                    newFileList.Add(file.MapTo<HT_DOC_FILE_INFO>());
                    // FileInfo.CopyTo without an overwrite flag throws when the target exists, so
                    // copying the same file twice fails on the second copy; the exception is not
                    // caught here.
                    source.CopyTo(savePath);
                });
                // Rows are inserted only after every physical copy in the loop has succeeded.
                HT_DOC_FILE_INFORepository.Insert(newFileList.ToArray());
            }

            return new AjaxResult("操作成功");

        }


        /// <summary>
        /// 改名
        /// </summary>
        /// <param name="id">文件夹ID</param>
        /// <param name="DOC_FOLDER_DESC">描述-包括虚拟文件夹</param>
        /// <param name="DOC_CATEGORY_CODE">类别</param>
        /// <param name="isFile">是否是文件：true是，false是文件夹</param>
        /// <returns></returns>
        [ModuleInfo]
        [UnitOfWork]
        [Description("重命名文件或文件夹")]
        [HttpPost]
        public AjaxResult Rename(string id, string DOC_FOLDER_DESC, string DOC_CATEGORY_CODE, bool isFile)
        {
            // DOC_FOLDER_DESC holds the new name for both files and folders; for files the stored
            // extension is re-appended.
            string name = DOC_FOLDER_DESC;
            string cat = DOC_CATEGORY_CODE;
            try
            {
                ClaimsPrincipal principal = ServiceProvider.GetCurrentUser();
                int userId = principal.Identity.GetUserId<int>();
                string userName = principal.Identity.GetNickName();

                // Files are renamed within their own directory; folders are renamed in their
                // parent directory and every descendant path is rewritten.
                if (isFile)
                {
                    // An unknown file id falls through to the success result without doing
                    // anything.
                    var fileInfo = HT_DOC_FILE_INFORepository.QueryAsNoTracking(a => a.Id == id).ToOutputs().FirstOrDefault();
                    if (fileInfo != null)
                    {
                        var filePath = DradarelPath.Combine(UploadBase, fileInfo.DOC_PATH, fileInfo.DOC_DESC);

                        if (global::System.IO.File.Exists(filePath))
                        {
                            // New name keeps the original extension: name "final" with postfix
                            // ".docx" gives "final.docx".
                            var newPath = DradarelPath.Combine(UploadBase, fileInfo.DOC_PATH, name + fileInfo.DOC_POSTFIX);
                            // The new name comes from the request, so it must still resolve inside
                            // the file's own directory.
                            if (!IsUnderFolder(DradarelPath.Combine(UploadBase, fileInfo.DOC_PATH), newPath))
                            {
                                return new AjaxResult("操作失败", AjaxResultType.Error);
                            }
                            // The physical move runs before the row update; File.Move throws if a
                            // file with the new name exists, and the catch block turns that into
                            // an error result.
                            global::System.IO.File.Move(filePath, newPath);
                            fileInfo.DOC_DESC = name + fileInfo.DOC_POSTFIX;
                            fileInfo.DOC_CATEGORY_CODE = cat;
                            fileInfo.LastUpdatedTime = DateTime.Now;
                            fileInfo.LastUpdatedUser = userName;
                            fileInfo.LastUpdaterId = userId;
                            HT_DOC_FILE_INFORepository.Update(fileInfo.MapTo<HT_DOC_FILE_INFO>());
                        }
                        else
                        {
                            return new AjaxResult("未找到文件！", AjaxResultType.Error);
                        }
                    }
                }
                else
                {
                    // Tracked query, unlike the others, because this row is changed and included
                    // in the batch update below.
                    var folder = HT_DOC_FILE_FOLDERRepository.Query().Where(c => c.Id == id).FirstOrDefault();
                    if (folder != null)
                    {
                        string newFolderPath = "";
                        // Old relative path, kept to rewrite the descendants' paths after the
                        // folder row changes.
                        var temp = folder.DOC_FOLDER_PATH;
                        string path = DradarelPath.Combine(UploadBase, folder.DOC_FOLDER_PATH);
                        // If the physical directory is missing, no row is changed and the method
                        // still reports success.
                        if (Directory.Exists(path))
                        {
                            //文件夹改名
                            string targetPath = DradarelPath.Combine(Path.GetDirectoryName(path), name);
                            if (!IsUnderFolder(Path.GetDirectoryName(path), targetPath))
                            {
                                return new AjaxResult("操作失败", AjaxResultType.Error);
                            }
                            // The new relative path is derived from the stored relative path,
                            // mirroring the physical target path above.
                            var parentFolderPath = Path.GetDirectoryName(DradarelPath.Combine(folder.DOC_FOLDER_PATH));
                            newFolderPath = DradarelPath.Combine(parentFolderPath, name);

                            folder.DOC_FOLDER_DESC = name;
                            folder.DOC_FOLDER_PATH = newFolderPath;
                            folder.DOC_CATEGORY_CODE = cat;
                            //文件夹相对路径调整
                            var subFolder = HT_DOC_FILE_FOLDERRepository.QueryAsNoTracking().Where(a => a.DOC_CHILD.StartsWith(folder.DOC_CHILD) && a.Id != folder.Id).ToList();
                            subFolder.ForEach(f =>
                            {
                                // Replace rewrites every occurrence of the old path text, for
                                // example "Files\A\Sub" becomes "Files\B\Sub" when "Files\A" is
                                // renamed to "Files\B".
                                f.DOC_FOLDER_PATH = f.DOC_FOLDER_PATH.Replace(temp, newFolderPath);
                                f.LastUpdatedTime = DateTime.Now;
                                f.LastUpdaterId = userId;
                                f.LastUpdatedUser = userName;
                            });
                            // Skipped when the name is unchanged.
                            if (path != targetPath)
                                Directory.Move(path, targetPath);
                            subFolder.Add(folder);

                            // Folder and descendants are written in one batch; DOC_CHILD is
                            // unchanged because the hierarchy itself stays the same.
                            HT_DOC_FILE_FOLDERRepository.Update(subFolder.ToArray());
                        }
                    }
                    else
                    {
                        return new AjaxResult("未找到文件夹！", AjaxResultType.Error);
                    }
                }

            }
            catch (Exception ex)
            {

                return new AjaxResult("发生异常：" + ex.Message, AjaxResultType.Error);
            }
            return new AjaxResult("操作成功", AjaxResultType.Success);
        }

        /// <summary>
        /// 移动文件或文件夹
        /// </summary>
        /// <param name="id">要移动的id</param>
        /// <param name="newFolderId">新文件夹的id</param>
        /// <param name="isFile">是否为文件</param>
        /// <returns></returns>
        [ModuleInfo]
        [UnitOfWork]
        [Description("移动文件")]
        [HttpPost]
        public AjaxResult Move(string id, string newFolderId, bool isFile)
        {
            // A fresh principal is read, as in Copy and Rename.
            ClaimsPrincipal principal = ServiceProvider.GetCurrentUser();
            int userId = principal.Identity.GetUserId<int>();
            string userName = principal.Identity.GetNickName();


            // The target folder is checked first, so a bad target fails before anything moves.
            var newFolderInfo = HT_DOC_FILE_FOLDERRepository.QueryAsNoTracking().Where(a => a.Id == newFolderId).FirstOrDefault();
            if (newFolderInfo == null)
            {
                return new AjaxResult("找不到目标文件夹", AjaxResultType.Error);
            }
            // Collects the outcome so the catch block can replace it with an error; on success a
            // new result carrying the target folder is returned instead.
            AjaxResult rst = new AjaxResult
            {
                Type = AjaxResultType.Success,
                Content = "操作成功"
            };
            try
            {
                if (isFile)
                {
                    // The physical file moves into the target folder's directory under its
                    // unchanged name, then only DOC_FOLDER_CODE is updated in the row.
                    var fileInfo = HT_DOC_FILE_INFORepository.QueryAsNoTracking(a => a.Id == id).ToOutputs().FirstOrDefault();

                    // An unknown id leaves fileInfo null, which throws here and becomes the error
                    // result.
                    var oldFilePath = DradarelPath.Combine(UploadBase, fileInfo.DOC_PATH, fileInfo.DOC_DESC);
                    var newPath = DradarelPath.Combine(UploadBase, newFolderInfo.DOC_FOLDER_PATH, fileInfo.DOC_DESC);
                    //先调整物理文件位置
                    global::System.IO.File.Move(oldFilePath, newPath);

                    fileInfo.DOC_FOLDER_CODE = newFolderInfo.Id;
                    HT_DOC_FILE_INFORepository.Update(fileInfo.MapTo<HT_DOC_FILE_INFO>());
                }
                else
                {
                    //文件夹移动
                    var oldFolderInfo = HT_DOC_FILE_FOLDERRepository.QueryAsNoTracking().Where(a => a.Id == id).FirstOrDefault();
                    //先调整物理文件位置
                    var oldPath = DradarelPath.Combine(UploadBase, oldFolderInfo.DOC_FOLDER_PATH);
                    // The folder keeps its DOC_FOLDER_DESC as its directory name inside the target
                    // folder.
                    var newPath = DradarelPath.Combine(UploadBase, newFolderInfo.DOC_FOLDER_PATH, oldFolderInfo.DOC_FOLDER_DESC);

                    var newFolderPath = DradarelPath.Combine(newFolderInfo.DOC_FOLDER_PATH, oldFolderInfo.DOC_FOLDER_DESC);
                    // Directory.Move throws if the target already exists, before any row is
                    // touched.
                    Directory.Move(oldPath, newPath);

                    //更新下级关系，继续父级的父级关系
                    var folders = HT_DOC_FILE_FOLDERRepository.QueryAsNoTracking().Where(a => a.DOC_CHILD.StartsWith(oldFolderInfo.DOC_CHILD)).OrderBy(p => p.DOC_CHILD).ToArray();
                    foreach (HT_DOC_FILE_FOLDER folder in folders)
                    {
                        // DOC_CHILD is cleared so GenerateChild below recomputes the whole subtree
                        // from the parent codes.
                        folder.DOC_CHILD = "";
                        // Only the moved root gets a new parent; descendants keep their parents,
                        // so the subtree's shape is unchanged.
                        folder.DOC_PARENT_CODE = folder.Id == oldFolderInfo.Id ? newFolderInfo.Id : folder.DOC_PARENT_CODE;
                        // Example: moving "Files\A\X" under "Files\B" rewrites "Files\A\X\Y" to
                        // "Files\B\X\Y".
                        folder.DOC_FOLDER_PATH = folder.DOC_FOLDER_PATH.Replace(oldFolderInfo.DOC_FOLDER_PATH, newFolderPath);

                        folder.LastUpdatedTime = DateTime.Now;
                        folder.LastUpdaterId = userId;
                        folder.LastUpdatedUser = userName;
                    }
                    // Recomputes DOC_CHILD for the moved subtree from DOC_PARENT_CODE before the
                    // batch update.
                    _generateService.GenerateChild(folders, "DOC_CHILD", "DOC_PARENT_CODE");
                    HT_DOC_FILE_FOLDERRepository.Update(folders);
                }
            }
            catch (Exception ex)
            {
                rst.Type = AjaxResultType.Error;
                rst.Content = "发生异常：" + ex.Message;
            }

            if (rst.Type == AjaxResultType.Error)
            {
                return rst;
            }
            return new AjaxResult("移动成功", AjaxResultType.Success, newFolderInfo);
        }
        /// <summary>
        /// 创建文件夹
        /// </summary>
        /// <param name="folderInfo">文件夹Dto</param>
        /// <returns></returns>
        [ModuleInfo]
        [UnitOfWork]
        [Description("新建文件夹")]
        [HttpPost]
        public AjaxResult CreateFolder(HT_DOC_FILE_FOLDERInputDto folderInfo)
        {
            // A path is required because the physical directory is created from it.
            if (folderInfo == null || string.IsNullOrEmpty(folderInfo.DOC_FOLDER_PATH))
            {
                return new AjaxResult("操作失败,路径参数为空", AjaxResultType.Error);
            }
            try
            {
                //文件夹详细信息
                string upStr = "";
                // For flag 1 folders the organisation fields come from the current user's
                // organisation, overriding values sent by the client.
                if (folderInfo.DOC_FOLDER_FLAG == 1)
                {
                    //机构文档需要通过权限，非自己机构及旗下机构文档 不允许操作
                    string orgCode = CurrentUser.GetOrgCode();

                    // A missing organisation row leaves org null and the next lines throw, which
                    // the catch block reports.
                    var org = OrganizationRepository.QueryAsNoTracking(a => a.OrgCode == orgCode).FirstOrDefault();
                    folderInfo.ORG_CODE = orgCode;
                    folderInfo.ORG_DESC = org.OrgDesc;
                    folderInfo.ORG_CHILD = org.OrgChild;
                }
                // upStr is empty, so the marker sequence is removed from the path text rather than
                // replaced.
                folderInfo.DOC_FOLDER_PATH = folderInfo.DOC_FOLDER_PATH.Replace("@#$&*", upStr);//$#&*每一层用父级路径拼接过来，MSSQL中层级路径使用字符串会导致查找异常，因此修改为特殊字符。查询时转化回来。
                // The path from the request must resolve under UploadBase plus
                // "UploadFiles\Files\"; for example "UploadFiles\Files\..\..\x" is refused.
                if (!IsUnderFolder(DradarelPath.Combine(UploadBase, folderPath), DradarelPath.Combine(UploadBase, folderInfo.DOC_FOLDER_PATH)))
                {
                    return new AjaxResult("操作失败", AjaxResultType.Error);
                }
                // CreateDirectory does nothing when the directory exists, so an existing physical
                // folder does not block the insert.
                Directory.CreateDirectory(DradarelPath.Combine(UploadBase, folderInfo.DOC_FOLDER_PATH)); //创建这个目录

                var newFolder = folderInfo.MapTo<HT_DOC_FILE_FOLDER>();
                // The new folder's DOC_CHILD is computed from its parent code before insert.
                _generateService.GenerateChild(new[] { newFolder }, "DOC_CHILD", "DOC_PARENT_CODE");
                HT_DOC_FILE_FOLDERRepository.Insert(newFolder);
            }
            catch (Exception ex)
            {
                return new AjaxResult("发生异常：" + ex.Message, AjaxResultType.Error);
            }
            return new AjaxResult("操作成功", AjaxResultType.Success);
        }
        /// <summary>
        /// 收藏/取消收藏
        /// </summary>
        /// <returns></returns>
        [ModuleInfo]
        [UnitOfWork]
        [Description("收藏文件")]
        [HttpPost]
        public AjaxResult Collect(FolderFileInputDto info, bool collect = true)
        {
            // A null DTO is refused without touching the table.
            if (info != null)
            {
                // Affected-row count from insert or delete decides success.
                int i;
                if (collect)
                {
                    //添加常用档
                    var userCon = new HT_SMART_USER_DOC_CON()
                    {
                        USERID = Convert.ToInt32(CurrentUser.GetUserId()),
                        U_CNAME = CurrentUser.GetNickName(),
                        CON_FLAG = info.TYPE_FLAG,
                        DOC_FOLDER_CODE = info.Id,
                        DOC_CODE = info.Id,
                        DOC_DESC = info.DOC_DESC,
                        DOC_CATEGORY_CODE = info.DOC_CATEGORY_CODE,
                    };
                    i = HT_SMART_USER_DOC_CONRepository.Insert(userCon);
                }
                else
                {
                    //取消收藏
                    i = HT_SMART_USER_DOC_CONRepository.DeleteBatch(a => a.Id == info.COLLECT_ID);
                }
                // Zero affected rows, such as an unknown COLLECT_ID, is reported as failure.
                if (i > 0)
                {
                    return new AjaxResult("操作成功", AjaxResultType.Success);
                }
                else
                {
                    return new AjaxResult("操作失败", AjaxResultType.Error);
                }
            }
            return new AjaxResult("找不到操作对象", AjaxResultType.Error);
        }
        /// <summary>
        /// 删除文件或文件夹
        /// </summary>
        /// <param name="ids">文件或文件夹id数组</param>
        /// <param name="isFile">是否为文件,true为文件，false为文件夹</param>
        /// <returns></returns>
        [ModuleInfo]
        [UnitOfWork]
        [Description("删除文件夹或文件")]
        [HttpPost]
        public AjaxResult Delete(string[] ids, bool isFile)
        {
            // Empty input is refused; a null array would throw here.
            if (ids.Length == 0)
            {
                return new AjaxResult("找不到操作目标", AjaxResultType.Error);
            }
            try
            {
                // File delete removes each document and all its history files; folder delete
                // removes whole subtrees with their documents.
                if (isFile)
                {
                    //获取要删除的文件列表
                    var files = HT_DOC_FILE_INFORepository.QueryAsNoTracking(a => ids.Contains(a.Id)).ToOutputs();
                    // History rows are matched by DOC_CODE against the requested document ids.
                    var hisfiles = HT_DOC_FILE_HISTORYRepository.QueryAsNoTracking(his => ids.Contains(his.DOC_CODE));
                    List<string> deleteList = new List<string>();
                    List<string> deleteHisList = new List<string>();
                    foreach (var file in files)
                    {
                        // A row whose physical file is already gone is still deleted from the
                        // database.
                        string savePath = DradarelPath.Combine(UploadBase, file.DOC_PATH, file.DOC_DESC);
                        if (global::System.IO.File.Exists(savePath))
                        {
                            global::System.IO.File.Delete(savePath); //删除物理目录文件及相关历史文件
                        }
                        deleteList.Add(file.Id);
                    }
                    // Each history row points to its own versioned file under the history tree.
                    foreach (var file in hisfiles)
                    {
                        string savePath = DradarelPath.Combine(UploadBase, file.DOC_PATH, file.DOC_DESC);
                        if (global::System.IO.File.Exists(savePath))
                        {

                            global::System.IO.File.Delete(savePath); //删除物理目录文件
                        }
                        deleteHisList.Add(file.Id);
                    }
                    // Row deletes run after the physical deletes above.
                    HT_DOC_FILE_INFORepository.DeleteBatch(a => deleteList.Contains(a.Id));
                    HT_DOC_FILE_HISTORYRepository.DeleteBatch(a => deleteHisList.Contains(a.Id));
                }
                else
                {
                    //获取要删除的文件夹列表
                    var folderInfo = HT_DOC_FILE_FOLDERRepository.QueryAsNoTracking(a => ids.Contains(a.Id)).ToList();
                    //获取所有相关文件夹列表
                    List<string> deleteFileList = new List<string>();
                    List<string> deleteFolderList = new List<string>();
                    foreach (var folder in folderInfo)
                    {
                        // The prefix match includes the folder itself and every descendant.
                        var FolderList = HT_DOC_FILE_FOLDERRepository.QueryAsNoTracking(a => a.DOC_CHILD.StartsWith(folder.DOC_CHILD)).Select(b => b.Id).ToList();
                        // Union removes duplicates when both a folder and one of its descendants
                        // are in the request.
                        deleteFolderList = deleteFolderList.Union(FolderList).ToList();

                        //查询所有文件夹下的文件(必须要等文档完全创建后再获取)
                        var FileInfoList = HT_DOC_FILE_INFORepository.QueryAsNoTracking(a => FolderList.Contains(a.DOC_FOLDER_CODE)).Select(b => b.Id).ToList();
                        deleteFileList = deleteFileList.Union(FileInfoList).ToList();
                        string savePath = DradarelPath.Combine(UploadBase, folder.DOC_FOLDER_PATH);
                        if (Directory.Exists(savePath))
                        {
                            // Recursive delete of the directory also removes files whose rows are
                            // not listed.
                            Directory.Delete(savePath, true); //删除物理目录结构  
                        }
                    }
                    //物理文件已经在上面删除，这里删除数据库
                    HT_DOC_FILE_INFORepository.DeleteBatch(a => deleteFileList.Contains(a.Id));
                    // Folder rows are deleted after their documents.
                    HT_DOC_FILE_FOLDERRepository.DeleteBatch(a => deleteFolderList.Contains(a.Id));
                }
            }
            catch (Exception ex)
            {

                return new AjaxResult("发生异常：" + ex.Message, AjaxResultType.Error);
            }

            return new AjaxResult("操作成功", AjaxResultType.Success);
        }
        /// <summary>
        /// 设置为首页流程图
        /// </summary>
        /// <param name="fileInfo"></param>
        /// <returns></returns>
        [UnitOfWork]
        [Description("将文件设置/取消为装置首页流程图")]
        [HttpPost]
        public AjaxResult SetOrgIndex(FolderFileOutputDto fileInfo, bool cancel)
        {
            // A null DTO gives a parameter error without touching the table.
            if (fileInfo != null)
            {
                List<HT_DOC_FILE_INFO> ids = new List<HT_DOC_FILE_INFO>();
                // An unknown id leaves file null and the assignment below throws.
                var file = HT_DOC_FILE_INFORepository.QueryAsNoTracking(a => a.Id == fileInfo.Id).FirstOrDefault();
                // cancel true clears the flag on this file; false sets it.
                file.INDEX_FLAG = cancel ? 0 : 1;
                ids.Add(file);
                if (!cancel)
                {
                    // Setting a new index file clears the flag on one other file in the same
                    // folder, so a folder normally holds one index file.
                    var currentIndexFile = HT_DOC_FILE_INFORepository.QueryAsNoTracking(a => a.DOC_FOLDER_CODE == fileInfo.DOC_FOLDER_CODE && a.INDEX_FLAG == 1 && a.Id != fileInfo.Id).FirstOrDefault();
                    //移除当前的
                    if (currentIndexFile != null)
                    {
                        currentIndexFile.INDEX_FLAG = 0;
                        ids.Add(currentIndexFile);
                    }
                }
                // Both changes go in one update; zero affected rows counts as failure.
                if (HT_DOC_FILE_INFORepository.Update(ids.ToArray()) > 0)
                    return new AjaxResult("操作成功", AjaxResultType.Success);
                else
                    return new AjaxResult("操作失败", AjaxResultType.Error);
            }
            return new AjaxResult("操作失败，请检查参数", AjaxResultType.Error);
        }


        /// <summary>
        /// 生成功能图文件夹
        /// </summary>
        /// <returns></returns>
        [UnitOfWork]
        [Description("生成流程图文件夹")]
        [HttpPost]
        public AjaxResult CreateOrgFlow()
        {
            // Reads every organisation; the tree is rebuilt from OrgParent links below.
            var allOrgInfo = orgService.ReadAll(string.Empty);
            //获取流程图文件夹
            var flowFolder = HT_DOC_FILE_FOLDERRepository.QueryAsNoTracking(a => a.DOC_FOLDER_FLAG == 4 && a.DOC_PARENT_CODE == "-1").FirstOrDefault();
            if (flowFolder == null)
            {
                return new AjaxResult("不存在流程图文件夹,请检查种子数据或数据库", AjaxResultType.Error);
            }
            // Filled depth-first by Recursion, so each parent appears before its children.
            List<HT_DOC_FILE_FOLDER> folders = new List<HT_DOC_FILE_FOLDER>();
            //递归增加目录
            Recursion(flowFolder, null, allOrgInfo, ref folders);
            if (folders.Count > 0)
            {
                // DOC_CHILD values are computed for the whole new list before insert; each call
                // builds new rows with fresh Guid ids.
                _generateService.GenerateChild(folders, "DOC_CHILD", "DOC_PARENT_CODE");
                var result = HT_DOC_FILE_FOLDERRepository.Insert(folders.ToArray());
                // Reports the number returned by Insert.
                return new AjaxResult($"生成{result}条", AjaxResultType.Success);
            }
            else
            {
                return new AjaxResult("生成0条", AjaxResultType.Success);
            }
        }
        /// <summary>
        /// Adds one folder per child organisation of orgModel under parentFolder, then recurses
        /// into that organisation's children, so the folder tree mirrors the organisation tree from
        /// the given level down.
        /// </summary>
        void Recursion(HT_DOC_FILE_FOLDER parentFolder, OrganizationOutputDto orgModel, List<OrganizationOutputDto> dtos, ref List<HT_DOC_FILE_FOLDER> folders)
        {
            // A random parent id is used only when no parent folder is passed.
            var parentFolderId = parentFolder == null ? Guid.NewGuid().ToString("N") : parentFolder.Id;
            List<OrganizationOutputDto> Organizations = new List<OrganizationOutputDto>();
            // A null orgModel selects the top level; otherwise the children whose OrgParent equals
            // orgModel's Id.
            if (orgModel == null)
            {
                Organizations = dtos.Where(a => a.OrgParent == null).ToList();
            }
            else
            {
                Organizations = dtos.Where(c => c.OrgParent == orgModel.Id).ToList();
            }
            // Recursion ends at an organisation with no children.
            if (Organizations.Count() > 0)
            {
                foreach (OrganizationOutputDto org in Organizations)
                {
                    HT_DOC_FILE_FOLDER orgFolder = new HT_DOC_FILE_FOLDER();
                    // Id is assigned here, not left to the database, because children created in
                    // the deeper calls need it as their DOC_PARENT_CODE.
                    orgFolder.Id = Guid.NewGuid().ToString("N");
                    orgFolder.DOC_FOLDER_DESC = org.OrgDesc;
                    orgFolder.DOC_FOLDER_CAPTION = org.OrgDesc;
                    // Flag 4 marks these as flow-chart folders, matching the root lookup in
                    // CreateOrgFlow.
                    orgFolder.DOC_FOLDER_FLAG = 4;
                    orgFolder.ORG_CODE = org.OrgCode;
                    orgFolder.ORG_DESC = org.OrgDesc;
                    orgFolder.ORG_CHILD = org.OrgChild;
                    orgFolder.DOC_PARENT_CODE = parentFolderId;
                    orgFolder.Show_Order = org.Show_Order;
                    //文件夹虚拟
                    orgFolder.DOC_FOLDER_PATH = DradarelPath.Combine(parentFolder.DOC_FOLDER_PATH, org.OrgFlowChartFolder != null ? org.OrgFlowChartFolder : org.OrgDesc);
                    folders.Add(orgFolder);

                    // Depth-first: this organisation's subtree is added before its next sibling.
                    Recursion(orgFolder, org, dtos, ref folders);
                }
            }
        }
        /// <summary>
        /// 页面查看必要权限
        /// </summary>
        [ModuleInfo]
        [Description("页面查看必要权限")]
        [HttpPost]
        [DependOnFunction("GetMenu", Controller = "FileFolder")]
        [DependOnFunction("Read", Controller = "FileFolder")]
        [DependOnFunction("GetFolderFile", Controller = "FileInfo")]
        [DependOnFunction("Get", Controller = "FileInfo")]
        [DependOnFunction("Read", Controller = "FilebaseGategory")]
        public void Read()
        {
        }

        /// <summary>
        /// Runs cmd.exe with redirected input and hands the caller a writer for the command lines.
        /// Output and error lines are echoed to the console, and the call blocks until cmd.exe
        /// exits.
        /// </summary>
        private void ExecBatCommand(Action<Action<string>> inputAction)
        {
            Process p = null;
            StreamWriter sIn = null;
            StreamReader sOut = null;
            try
            {
                // UseShellExecute must be false for the redirections below to work.
                p = new Process();
                p.StartInfo.FileName = "cmd.exe";
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = false;
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                // Handlers are attached before Start and the async reads begin right after it, so
                // no output is missed.
                p.OutputDataReceived += (sender, e) => Console.WriteLine(e.Data);
                p.ErrorDataReceived += (sender, e) => Console.WriteLine(e.Data);

                p.Start();
                sIn = p.StandardInput;
                // AutoFlush sends each command line to cmd.exe as soon as it is written.
                sIn.AutoFlush = true;
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
 
                // The callback writes its lines in order; it must end with an exit command, or
                // WaitForExit below blocks.
                inputAction(value => sIn.WriteLine(value)); // 这一行影响日志信息

                // Blocks until cmd.exe exits, so the converter has finished before the caller
                // checks the result.
                p.WaitForExit();

            }
            finally
            {
                // Cleanup: a process still running after an exception is killed.
                if (p != null && !p.HasExited)
                {
                    p.Kill();
                }
                if (sIn != null)
                {
                    sIn.Close();
                }
                if (sOut != null)
                {
                    sOut.Close();
                }
                if (p != null)
                {
                    p.Close();
                }
            }
        }
        /// <summary>
        /// True only when path resolves to a location strictly inside baseFolder. Both are made
        /// absolute with GetFullPath so ".." segments are resolved first.
        /// </summary>
        private static bool IsUnderFolder(string baseFolder, string path)
        {
            var basePath = Path.GetFullPath(baseFolder);
            // The trailing separator stops sibling names from matching: base "C:\w\Files" becomes
            // "C:\w\Files\", so "C:\w\FilesX\a" fails while "C:\w\Files\a" passes.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            // Comparison ignores case; a path equal to the base itself fails because it lacks the
            // trailing separator.
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        private string GetVersion(string versionStr, string splitOperator = ".")
        {
            if (int.TryParse(versionStr.Replace(splitOperator, ""), out int version))
            {
                version = version + 1;
                var newStr = version.ToString().ToCharArray();
                return string.Join(splitOperator, newStr);
            }
            else
            {
                // Any version that is not all digits once the separators are removed is returned
                // unchanged.
                return versionStr;
            }
        }
        /// <summary>
        /// 压缩文件
        /// </summary>
        /// <param name="filenames">要压缩的文件</param>
        /// <param name="fileName">压缩包内的文件名</param>
        /// <param name="name">压缩后的文件名</param>
        /// <param name="Level">压缩等级,整数：压缩比率越高，文件越小，但是压缩时间越长。0-9的范围。9时的压缩比是最大的。</param>
        private void ZipFileMain(string[] filenames, string[] fileName, string name, int Level)
        {
            // Creates or truncates the zip at name; entries are added in the order of filenames.
            ZipOutputStream zipstream = new ZipOutputStream(global::System.IO.File.Create(name));
            Crc32 crc = new Crc32();
            zipstream.SetLevel(Level);
            try
            {
                int i = 0;
                // fileName must be at least as long as filenames, because entry i is named
                // fileName[i].
                foreach (string filename in filenames)
                {
                    FileStream fs = global::System.IO.File.OpenRead(filename);
                    // Each file is read whole into memory so its size and CRC can be set on the
                    // entry before writing.
                    byte[] buffer = new byte[fs.Length];
                    fs.Read(buffer, 0, buffer.Length);

                    ZipEntry entry = new ZipEntry(fileName[i]);
                    entry.DateTime = DateTime.Now;
                    entry.Size = fs.Length;
                    fs.Close();
                    // One Crc32 is reused across files, so it is reset for each entry.
                    crc.Reset();
                    crc.Update(buffer);
                    entry.Crc = crc.Value;
                    zipstream.PutNextEntry(entry);
                    zipstream.Write(buffer, 0, buffer.Length);
                    i++;
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // Finish writes the zip's central directory; it runs even after an error, then the
                // stream is closed.
                zipstream.Finish();
                zipstream.Close();
            }
        }

        /// <summary>
        /// Zips every file under strFile into strZip, with entry names relative to strFile; the
        /// trailing separator is required by the name calculation in zip.
        /// </summary>
        private void ZipFolder(string strFile, string strZip)
        {
            if (strFile[strFile.Length - 1] != Path.DirectorySeparatorChar)
            {
                strFile += Path.DirectorySeparatorChar;
            }
            ZipOutputStream outstream = new ZipOutputStream(global::System.IO.File.Create(strZip));
            //方法开始
            outstream.SetLevel(6);
            // The same folder is passed twice: once as the current directory and once as the fixed
            // root used to build entry names.
            zip(strFile, outstream, strFile);
            outstream.Finish();
            outstream.Close();
        }

        /// <summary>
        /// Walks strFile recursively; subdirectories recurse and files become entries. Empty
        /// directories produce no entries.
        /// </summary>
        private void zip(string strFile, ZipOutputStream outstream, string staticFile)
        {
            if (strFile[strFile.Length - 1] != Path.DirectorySeparatorChar)
                strFile += Path.DirectorySeparatorChar;
            Crc32 crc = new Crc32();

            // GetFileSystemEntries returns files and subdirectories together; they are told apart
            // below.
            string[] filenames = Directory.GetFileSystemEntries(strFile);
            foreach (string file in filenames)
            {
                if (Directory.Exists(file))
                {
                    zip(file, outstream, staticFile);
                }
                else // 否则直接压缩文件
                {
                    FileStream fs = global::System.IO.File.OpenRead(file);

                    byte[] buffer = new byte[fs.Length];
                    fs.Read(buffer, 0, buffer.Length);

                    // staticFile ends with a separator, so the text after its last separator is
                    // the path relative to the root: root "C:\w\A\" and file "C:\w\A\sub\x.txt"
                    // give the entry "sub\x.txt".
                    string tempFile = file.Substring(staticFile.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                    ZipEntry entry = new ZipEntry(tempFile);

                    entry.DateTime = DateTime.Now;
                    entry.Size = fs.Length;

                    fs.Close();

                    // The shared Crc32 is reset per file, as in ZipFileMain.
                    crc.Reset();
                    crc.Update(buffer);

                    entry.Crc = crc.Value;
                    outstream.PutNextEntry(entry);

                    outstream.Write(buffer, 0, buffer.Length);
                }
            }
        }
    }
}

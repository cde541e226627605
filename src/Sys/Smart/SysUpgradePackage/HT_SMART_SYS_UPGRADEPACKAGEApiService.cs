/*
 * Exposes HTTP endpoints for managing app upgrade package records: reading a page of them,
 * creating, updating, publishing and taking them down. Create and Update check every input DTO for
 * required fields, for the alternate download URL rule and for an existing record with the same
 * app id, platform and version before passing the whole batch to the base service. Publish sets
 * one record's flag to 1 and demotes other flag-1 records of the same app and platform to 2. When
 * the record's download URL contains "Temp", Publish also copies the file into a per app, platform
 * and version folder under the web root, fills a download page and, for iOS app packages, a plist
 * from templates, and rewrites the URL. UnPublish moves a flag-1 record to 2, and IsUnderFolder
 * rejects built paths that resolve outside their expected folder.
 */
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using OSharp.Authorization.Modules;
using OSharp.AspNetCore;
using OSharp.AspNetCore.Mvc.Filters;
using OSharp.AspNetCore.UI;
using OSharp.Data;
using OSharp.Entity;
using OSharp.Exceptions;
using OSharp.Extensions;
using OSharp.Filter;
using OSharp.Mapping;
using JalleLor.Core.Extensions;
using JalleLor.Core.Utils;
using JalleLor.Sys.Smart.Dtos;
using JalleLor.Sys.Smart.Entities;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Linq.Expressions;

namespace JalleLor.Application.Sys.Smart.SysUpgradePackage
{
    /// <summary>
    /// Generic CRUD over the upgrade package entity with string keys comes from SystemApiService;
    /// this class adds validation and the publish workflow.
    /// </summary>
    [Description("系统管理-APP版本管理")]
    [ModuleInfo(Position = "Smart", PositionName = "移动应用")]
    public class HT_SMART_SYS_UPGRADEPACKAGEApiService : SystemApiService<HT_SMART_SYS_UPGRADEPACKAGE, HT_SMART_SYS_UPGRADEPACKAGEInputDto, HT_SMART_SYS_UPGRADEPACKAGEOutputDto, string>
    {
        /// <summary>
        /// Used by Publish to find the web root; Publish may assign WebRootPath on this instance
        /// when it is blank.
        /// </summary>
        private readonly IWebHostEnvironment hostingEnvironment;

        public HT_SMART_SYS_UPGRADEPACKAGEApiService(IServiceProvider provider, IWebHostEnvironment environment)
           : base(provider)
        {
            hostingEnvironment = environment;
        }

        /// <summary>
        /// Marked AllowAnonymous, so clients can read package pages without signing in; paging and
        /// filtering are left entirely to base.Read.
        /// </summary>
        [HttpPost]
        [Description("读取版本信息")]
        [AllowAnonymous]
        public PageData<HT_SMART_SYS_UPGRADEPACKAGEOutputDto> ReadUpgadepack(PageRequest request)
        {
            return base.Read(request);
        }

        /// <summary>
        /// Checks stop at the first failing DTO and return its message, so nothing in the batch is
        /// saved unless every DTO passes.
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction("Read")]
        [UnitOfWork]
        [Description("新增")]
        public override async Task<AjaxResult> Create(HT_SMART_SYS_UPGRADEPACKAGEInputDto[] dtos)
        {
            // The result starts as an error so each early return only needs to set Content.
            AjaxResult ajaxResult = new AjaxResult
            {
                Type = AjaxResultType.Error
            };

            foreach (HT_SMART_SYS_UPGRADEPACKAGEInputDto dto in dtos)
            {
                if (string.IsNullOrEmpty(dto.APP_ID))
                {
                    ajaxResult.Content = "应用标识不能为空";
                    return ajaxResult;
                }
                if (string.IsNullOrEmpty(dto.PACKAGE_PLATFORM))
                {
                    ajaxResult.Content = "平台类型不能为空";
                    return ajaxResult;
                }
                if (string.IsNullOrEmpty(dto.PACKAGE_VERSION))
                {
                    ajaxResult.Content = "版本号不能为空";
                    return ajaxResult;
                }
                if (string.IsNullOrEmpty(dto.SERVER_DOMAIN))
                {
                    ajaxResult.Content = "服务器域名不能为空";
                    return ajaxResult;
                }
                // An alternate URL is required only when USE_ALTERNATE_DOWNLOAD_URL is 0; any
                // other value skips both URL checks.
                if (dto.USE_ALTERNATE_DOWNLOAD_URL == 0 && string.IsNullOrEmpty(dto.ALTERNATE_DOWNLOAD_URL))
                {
                    ajaxResult.Content = "备用下载地址不能为空";
                    return ajaxResult;
                }
                // The earlier check guarantees ALTERNATE_DOWNLOAD_URL is non-empty here, and
                // PACKAGE_TYPE is compared case-insensitively, so "WGT" also needs a URL ending in
                // "wgt".
                if (dto.USE_ALTERNATE_DOWNLOAD_URL == 0 && dto.PACKAGE_TYPE?.ToLower() == "wgt" && !dto.ALTERNATE_DOWNLOAD_URL.EndsWith("wgt"))
                {
                    ajaxResult.Content = "IOS平台下升级包类型为wgt，备用下载地址必须指向wgt";
                    return ajaxResult;
                }
                // Uniqueness is per app id, platform and version, checked against stored records.
                if (Repository.CheckExists(a => a.PACKAGE_PLATFORM == dto.PACKAGE_PLATFORM && a.APP_ID == dto.APP_ID && a.PACKAGE_VERSION == dto.PACKAGE_VERSION))
                {
                    ajaxResult.Content = "相同应用标识、平台下，版本号不能相同";
                    return ajaxResult;
                }
            }
            // Reached only after every DTO passed, and the base result replaces the error result.
            ajaxResult = await base.Create(dtos);
            return ajaxResult;
        }

        /// <summary>
        /// Runs the same checks as Create plus a non-empty Id.
        /// </summary>
        [HttpPost]
        [ModuleInfo]
        [DependOnFunction("Read")]
        [UnitOfWork]
        [Description("更新")]
        public override async Task<AjaxResult> Update(HT_SMART_SYS_UPGRADEPACKAGEInputDto[] dtos)
        {
            AjaxResult ajaxResult = new AjaxResult
            {
                Type = AjaxResultType.Error
            };
            foreach (HT_SMART_SYS_UPGRADEPACKAGEInputDto dto in dtos)
            {
                if (string.IsNullOrEmpty(dto.Id))
                {
                    ajaxResult.Content = "主键不能为空";
                    return ajaxResult;
                }
                if (string.IsNullOrEmpty(dto.APP_ID))
                {
                    ajaxResult.Content = "应用标识不能为空";
                    return ajaxResult;
                }
                if (string.IsNullOrEmpty(dto.PACKAGE_PLATFORM))
                {
                    ajaxResult.Content = "平台类型不能为空";
                    return ajaxResult;
                }
                if (string.IsNullOrEmpty(dto.PACKAGE_VERSION))
                {
                    ajaxResult.Content = "版本号不能为空";
                    return ajaxResult;
                }
                if (string.IsNullOrEmpty(dto.SERVER_DOMAIN))
                {
                    ajaxResult.Content = "服务器域名不能为空";
                    return ajaxResult;
                }
                if (dto.USE_ALTERNATE_DOWNLOAD_URL == 0 && string.IsNullOrEmpty(dto.ALTERNATE_DOWNLOAD_URL))
                {
                    ajaxResult.Content = "备用下载地址不能为空";
                    return ajaxResult;
                }
                if (dto.USE_ALTERNATE_DOWNLOAD_URL == 0 && dto.PACKAGE_TYPE?.ToLower() == "wgt" && !dto.ALTERNATE_DOWNLOAD_URL.EndsWith("wgt"))
                {
                    ajaxResult.Content = "IOS平台下升级包类型为wgt，备用下载地址必须指向wgt";
                    return ajaxResult;
                }
                // Excludes the record's own Id, so saving a record without changing its version
                // does not count as a duplicate.
                if (Repository.CheckExists(a => a.Id != dto.Id && a.PACKAGE_PLATFORM == dto.PACKAGE_PLATFORM && a.APP_ID == dto.APP_ID && a.PACKAGE_VERSION == dto.PACKAGE_VERSION))
                {
                    ajaxResult.Content = "已存在相同应用标识、平台、版本号的记录";
                    return ajaxResult;
                }
            }
            ajaxResult = await base.Update(dtos);
            return ajaxResult;
        }

        /// <summary>
        /// Steps run in order: validate, load the record, refuse if already published, demote the
        /// others, optionally move files and build pages, then save. Any exception becomes an error
        /// result whose text includes the exception message.
        /// </summary>
        [Description("发布")]
        [ModuleInfo]
        [HttpPost]
        [UnitOfWork]
        public async Task<AjaxResult> Publish(HT_SMART_SYS_UPGRADEPACKAGEInputDto dto)
        {
            // Flag values: 1 means published and 2 means taken down; UnPublish uses the same pair.
            int publishFlag_published = 1;
            int publishFlag_offered = 2;

            AjaxResult ajaxResult = new AjaxResult();
            ajaxResult.Type = AjaxResultType.Error;
            try
            {
                if (string.IsNullOrEmpty(dto.Id))
                {
                    ajaxResult.Type = AjaxResultType.Error;
                    ajaxResult.Content = "信息主键不能为空";
                    return ajaxResult;
                }
                if (string.IsNullOrEmpty(dto.APP_ID))
                {
                    ajaxResult.Type = AjaxResultType.Error;
                    ajaxResult.Content = "应用标识不能为空";
                    return ajaxResult;
                }
                //检查是否重复发布
                var packageInfo = Repository.Query().Where(c => c.Id == dto.Id).FirstOrDefault();
                // Before the files are moved, the loaded entity gets flag 1 and a batch update
                // sets flag 2 on every other flag-1 record of the same app and platform, so only
                // this record stays published for that pair.
                if (packageInfo.PUBLISH_FLAG == publishFlag_published)
                {
                    return new AjaxResult("不能重复发布", AjaxResultType.Error);
                }
                //修改记录状态
                packageInfo.PUBLISH_FLAG = publishFlag_published;
                //将同应用、同平台其他已发布版本下架
                await Repository.UpdateBatchAsync(a => a.APP_ID == packageInfo.APP_ID && a.PACKAGE_PLATFORM == packageInfo.PACKAGE_PLATFORM && a.PUBLISH_FLAG == publishFlag_published && a.Id != packageInfo.Id, a => new HT_SMART_SYS_UPGRADEPACKAGE { PUBLISH_FLAG = publishFlag_offered });
                //拼装下载地址
                if (packageInfo.DOWNLOAD_URL.Contains("Temp"))
                {
                    // Only download URLs containing "Temp" are moved; otherwise only the flag
                    // changes. The leading slash is removed before the URL is joined with the web
                    // root as a relative path.
                    if (packageInfo.DOWNLOAD_URL.StartsWith("/"))
                    {
                        packageInfo.DOWNLOAD_URL = packageInfo.DOWNLOAD_URL.Substring(1);
                    }
                    if (string.IsNullOrWhiteSpace(hostingEnvironment.WebRootPath))
                    {
                        // Gives a fallback of ContentRootPath plus "wwwroot" when the host has no
                        // web root set.
                        hostingEnvironment.WebRootPath = ElroTia.Combine(hostingEnvironment.ContentRootPath, "wwwroot");
                    }
                    var wwwroot = hostingEnvironment.WebRootPath;
                    var sourceFileFullPath = ElroTia.Combine(wwwroot, packageInfo.DOWNLOAD_URL);
                    // Rejects a stored URL that resolves outside wwwroot, for example one
                    // containing "../".
                    if (!IsUnderFolder(wwwroot, sourceFileFullPath))
                    {
                        ajaxResult.Type = AjaxResultType.Error;
                        ajaxResult.Content = "下载地址无效";
                        return ajaxResult;
                    }
                    // The bare file name is reused as the package description, the copied file's
                    // name and the name in the built URLs.
                    var sourceFileName = Path.GetFileName(sourceFileFullPath);

                    //设置更新包描述信息
                    packageInfo.PACKAGE_DESC = sourceFileName;

                    //升级包存放的文件夹
                    var packageFolder = $@"UploadFiles/AppPublish/Publish/{packageInfo.APP_ID}/{packageInfo.PACKAGE_PLATFORM}/{packageInfo.PACKAGE_VERSION}/";
                    // Example: APP_ID "A1", platform "android", version "1.2.0" gives
                    // UploadFiles/AppPublish/Publish/A1/android/1.2.0/. The trailing slash matters
                    // because later paths are joined to it by plain string concatenation.
                    var packageFolderFullPath = ElroTia.Combine(wwwroot, packageFolder);
                    var publishRootFullPath = ElroTia.Combine(wwwroot, @"UploadFiles/AppPublish/Publish/");
                    // Guards against app id, platform or version values that would climb out of
                    // the publish root.
                    if (!IsUnderFolder(publishRootFullPath, packageFolderFullPath))
                    {
                        ajaxResult.Type = AjaxResultType.Error;
                        ajaxResult.Content = "应用标识、平台类型或版本号无效";
                        return ajaxResult;
                    }
                    //如果文件夹已存在，则删除文件夹下的所有文件夹和文件，如果不存在，则新建
                    DirectoryInfo packageFolderDir = new DirectoryInfo(packageFolderFullPath);
                    // An existing version folder is emptied, files first and then subfolders
                    // recursively, so publishing the same version again leaves only the newly
                    // copied files.
                    if (!packageFolderDir.Exists)
                    {
                        Directory.CreateDirectory(packageFolderFullPath);
                    }
                    else
                    {
                        foreach (FileInfo file in packageFolderDir.GetFiles())
                        {
                            file.Delete();
                        }
                        //删除子目录
                        foreach (DirectoryInfo subDir in packageFolderDir.GetDirectories())
                        {
                            subDir.Delete(true);
                        }
                    }
                    var targetFileFullPath = ElroTia.Combine(packageFolderFullPath, sourceFileName);
                    // After the emptying above the target is normally absent; this delete keeps
                    // File.Copy, which does not overwrite, from failing.
                    if (global::System.IO.File.Exists(targetFileFullPath))
                    {
                        global::System.IO.File.Delete(targetFileFullPath);
                    }
                    // The Temp source file is copied, not moved, and stays in place.
                    global::System.IO.File.Copy(sourceFileFullPath, targetFileFullPath);

                    var downloadTemplateFolder = ElroTia.Combine(wwwroot, @"UploadFiles/AppPublish/DownLoadTemplate/");
                    // Joined by string concatenation, so this depends on the template folder
                    // string ending with a separator.
                    var templateFileFullPath = downloadTemplateFolder + "download.html";
                    var sourceHtmlFileFulPath = packageFolderFullPath + "download.html";
                    if (global::System.IO.File.Exists(sourceHtmlFileFulPath))
                    {
                        global::System.IO.File.Delete(sourceHtmlFileFulPath);
                    }
                    // The shared template is copied first and then rewritten in place below.
                    global::System.IO.File.Copy(templateFileFullPath, sourceHtmlFileFulPath);
                     
                    // .NET Core does not include GB2312 by default, so the code-pages provider
                    // must be registered before GetEncoding or it throws.
                    Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                    Encoding encoding = Encoding.GetEncoding("GB2312"); //gb2312编码

                    // One stream serves both the read and the rewrite of the copied page.
                    using (Stream newFileStream = new FileStream(sourceHtmlFileFulPath, FileMode.Open))
                    {
                        using (StreamReader sr = new StreamReader(newFileStream, encoding))
                        {
                            var htmlContent = sr.ReadToEnd();
                            // Placeholders get the app name, server domain and two relative paths
                            // under packageFolder: the plist link, even for packages that get no
                            // plist, and the package file itself.
                            htmlContent = htmlContent.Replace("$[AppName]$", packageInfo.APP_NAME).Replace("$[Domain]$", packageInfo.SERVER_DOMAIN).Replace("$[PlistFileFullPath]$", packageFolder + "smartapp.plist").Replace("$[ApkFileFullPath]$", packageFolder + sourceFileName);
                            newFileStream.Seek(0, SeekOrigin.Begin);
                            // Rewinding and truncating to zero keeps tail bytes of the longer
                            // template out of the output when the replaced text is shorter.
                            newFileStream.SetLength(0);
                            // The page is written back in GB2312, the same encoding it was read
                            // with.
                            using (StreamWriter sw = new StreamWriter(newFileStream, encoding))
                            {
                                sw.Write(htmlContent);
                                sw.Flush();
                            }
                        }
                    }

                    //仅对IOS+app进行处理
                    if (packageInfo.PACKAGE_PLATFORM.ToLower() == "ios"
                        && packageInfo.PACKAGE_TYPE?.ToLower() == "app")
                    {
                        // Only iOS packages whose type is "app" get a plist, compared
                        // case-insensitively.
                        var sourcePlistFileFulPath = downloadTemplateFolder + "smartapp.plist";
                        var plistFileFullPath = packageFolderFullPath + "smartapp.plist";

                        if (global::System.IO.File.Exists(plistFileFullPath))
                        {
                            global::System.IO.File.Delete(plistFileFullPath);
                        }
                        global::System.IO.File.Copy(sourcePlistFileFulPath, plistFileFullPath);

                        using (Stream newFileStream = new FileStream(plistFileFullPath, FileMode.Open))
                        {
                            using (StreamReader sr = new StreamReader(newFileStream, encoding))
                            {
                                var plistContent = sr.ReadToEnd();
                                // Besides the name and domain, the plist gets the app id and the
                                // relative path to the copied package file.
                                plistContent = plistContent.Replace("$[AppName]$", packageInfo.APP_NAME).Replace("$[Domain]$", packageInfo.SERVER_DOMAIN).Replace("$[AppId]$", packageInfo.APP_ID).Replace("$[IpaFileFullPath]$", packageFolder + sourceFileName);
                                // Same rewind-and-truncate step as the HTML page.
                                newFileStream.Seek(0, SeekOrigin.Begin);
                                newFileStream.SetLength(0);
                                using (BinaryWriter bw = new BinaryWriter(newFileStream))
                                {
                                    // The content is read as GB2312 but written as raw UTF-8
                                    // bytes, with no byte order mark.
                                    bw.Write(Encoding.UTF8.GetBytes(plistContent));
                                    bw.Flush();
                                }
                            }
                        }
                    }

                    //构建下载地址
                    if (packageInfo.PACKAGE_TYPE?.ToLower() == "wgt")
                    {
                        // wgt packages link straight to the copied file whatever the platform.
                        packageInfo.DOWNLOAD_URL = packageFolder + sourceFileName;
                    }
                    else
                    {
                        if (packageInfo.PACKAGE_PLATFORM.ToLower() == "ios")
                        {
                            // Other iOS packages point at the generated download page instead of
                            // the file.
                            packageInfo.DOWNLOAD_URL = packageFolder + "download.html";
                        }
                        else
                        {
                            // Example: android package app.apk in folder
                            // UploadFiles/AppPublish/Publish/A1/android/1.2.0/ gives that folder
                            // plus "app.apk".
                            packageInfo.DOWNLOAD_URL = packageFolder + sourceFileName;
                        }
                    }
                } 
                // Saves the flag, description and URL set above; records outside the Temp branch
                // save only the new flag.
                await Repository.UpdateAsync(packageInfo);
                ajaxResult.Type = AjaxResultType.Success;
                ajaxResult.Content = "发布成功";

            }
            catch (Exception ex)
            {
                // Failures at any step, including file IO, end here with the exception message
                // appended to the failure text.
                ajaxResult.Type = AjaxResultType.Error;
                ajaxResult.Content = "发布失败:" + ex.Message;
            }

            return ajaxResult;
        }

        /// <summary>
        /// Takes down a published record; only flag 1 may move to flag 2, and the other records are
        /// not touched.
        /// </summary>
        [Description("下架")]
        [ModuleInfo]
        [HttpPost]
        [UnitOfWork]
        public async Task<AjaxResult> UnPublish(HT_SMART_SYS_UPGRADEPACKAGEInputDto dto)
        {
            int publishFlag_published = 1;
            int publishFlag_offered = 2;

            AjaxResult ajaxResult = new AjaxResult();
            ajaxResult.Type = AjaxResultType.Error;
            try
            {
                if (string.IsNullOrEmpty(dto.Id))
                {
                    ajaxResult.Type = AjaxResultType.Error;
                    ajaxResult.Content = "信息主键不能为空";
                    return ajaxResult;
                }
                if (string.IsNullOrEmpty(dto.APP_ID))
                {
                    ajaxResult.Type = AjaxResultType.Error;
                    ajaxResult.Content = "应用标识不能为空";
                    return ajaxResult;
                }
                var packageInfo = Repository.Query().Where(c => c.Id == dto.Id).FirstOrDefault();
                // Both an unpublished record and one already taken down are refused with the same
                // message.
                if (packageInfo.PUBLISH_FLAG != publishFlag_published)
                {
                    return new AjaxResult("不能下架操作", AjaxResultType.Error);
                }
                packageInfo.PUBLISH_FLAG = publishFlag_offered;
                // The saved record keeps its files and download URL; only the flag changes.
                await Repository.UpdateAsync(packageInfo);
                ajaxResult.Type = AjaxResultType.Success;
                ajaxResult.Content = "下架成功";

            }
            catch (Exception ex)
            {
                ajaxResult.Type = AjaxResultType.Error;
                ajaxResult.Content = "下架失败:" + ex.Message;
            }
            return ajaxResult;
        }

        /// <summary>
        /// True only when path resolves strictly inside baseFolder, after both are made absolute
        /// with Path.GetFullPath.
        /// </summary>
        private static bool IsUnderFolder(string baseFolder, string path)
        {
            // The trailing separator makes a sibling such as "/srv/wwwroot2/x" fail against base
            // "/srv/wwwroot".
            var root = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // Example: "/srv/wwwroot/Temp/a.apk" stays as is, while "/srv/wwwroot/../x" resolves
            // to "/srv/x" and fails.
            var full = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // Ordinal comparison is case-sensitive. The base folder itself fails, because without
            // its trailing separator it cannot start with root.
            return full.StartsWith(root, StringComparison.Ordinal) && full.Length > root.Length;
        }
    }
}

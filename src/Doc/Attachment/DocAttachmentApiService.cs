/*
 * Stores uploaded files under the web root and, for configured uploads, records them as attachment
 * rows. UploadFiles takes one of two paths: without CON_CODE it writes to UploadFiles/<SCOPE>
 * after an extension block and a containment check; with CON_CODE it loads an
 * HT_DOC_ATTACHMENT_CON record, applies its size and extension limits, writes to a dated folder
 * and, for save type "1", creates an HT_DOC_ATTACHMENT through the inherited Create. QueryFileList
 * and DeleteFiles read the same configuration and work only on stored rows. GetByteSize and
 * GetServerUrl are helpers kept out of routing.
 */
using JalleLor.Doc.Attachment.Dtos;
using JalleLor.Doc.Attachment.Entities;
using OSharp.AspNetCore.Mvc.Filters;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using JalleLor.Core.Utils;
using JalleLor.Core;
using OSharp.Filter;
using OSharp.Entity;
using OSharp.Data;
using OSharp.AspNetCore.UI;
using OSharp.AspNetCore;
using OSharp.Authorization;
using Microsoft.AspNetCore.Mvc;
using OSharp.Authorization.Modules;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Configuration;
using OSharp;
using Microsoft.AspNetCore.Hosting;

namespace JalleLor.Application.Doc.Attachment
{
    //系统附件
    [ModuleInfo()]
    [Description("文档管理-系统附件")]
    public class DocAttachmentApiService : DocApiService<HT_DOC_ATTACHMENT, HT_DOC_ATTACHMENTInputDto, HT_DOC_ATTACHMENTOutputDto, string>
    {
        /// <summary>
        /// The environment it holds may get its WebRootPath filled in by UploadFiles when that is
        /// empty.
        /// </summary>
        private readonly IWebHostEnvironment hostingEnvironment; 
        /// <summary>
        /// Resolved from ServiceProvider on every access rather than held in a field; each
        /// UploadFiles, QueryFileList or DeleteFiles call reads it once.
        /// </summary>
        protected IRepository<HT_DOC_ATTACHMENT_CON, string> HT_DOC_ATTACHMENT_CONRepository =>
               ServiceProvider.GetService<IRepository<HT_DOC_ATTACHMENT_CON, string>>();
        /// <summary>
        /// The environment is injected next to the provider because upload paths are built from its
        /// WebRootPath and ContentRootPath.
        /// </summary>
        public DocAttachmentApiService(IServiceProvider provider, IWebHostEnvironment environment)
           : base(provider)
        {
            this.hostingEnvironment = environment;
        }

        /// <summary>
        /// 附件上传
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ModuleInfo()]
        [Description("附件上传")]
        [UnitOfWork]
        [LoggedIn]
        [RequestSizeLimit(52428800)]
        public virtual async Task<AjaxResult> UploadFiles([FromForm] UploadFilesInputDto uploadFilesInputDto)
        {
            AjaxResult ajaxResult = new AjaxResult();
            // Only the two success paths below switch Type to Success.
            ajaxResult.Type = AjaxResultType.Error;

            // An empty upload is refused before any configuration is read; RequestSizeLimit above
            // caps request bodies at 52428800 bytes, that is 50 × 1024 × 1024.
            if (uploadFilesInputDto.file.Length == 0)
            {
                ajaxResult.Type = AjaxResultType.Error;
                ajaxResult.Content = "未获取到附件内容";
                return ajaxResult;
            }

            // A missing CON_CODE selects the unconfigured path keyed by SCOPE; otherwise every
            // limit comes from the stored configuration.
            if (string.IsNullOrEmpty(uploadFilesInputDto.CON_CODE))
            {
                if (string.IsNullOrEmpty(uploadFilesInputDto.SCOPE))
                {
                    ajaxResult.Type = AjaxResultType.Error;
                    ajaxResult.Content = "附件存储相对路径参数不能为空";
                    return ajaxResult;
                }
                //无配置时不限大小和类型，但网页和脚本会被原样返回给浏览器，不能上传
                string scopePostfix = global::System.IO.Path.GetExtension(uploadFilesInputDto.file.FileName);
                // The extension check ignores case, so "page.HTML" yields ".HTML" and is refused
                // just like ".html".
                if (new[] { ".htm", ".html", ".xhtml", ".svg", ".xml", ".js" }.Contains(scopePostfix, StringComparer.OrdinalIgnoreCase))
                {
                    ajaxResult.Type = AjaxResultType.Error;
                    ajaxResult.Content = "不能上传后缀为[" + scopePostfix + "]的文件";
                    return ajaxResult;
                }
                // SCOPE comes from the request and may contain separators, which is why the
                // resolved path is checked against the upload root below.
                string scopeFolderPath = "UploadFiles" + "/" + uploadFilesInputDto.SCOPE;
                // When the host has no web root, ContentRootPath/wwwroot is set on the shared
                // environment object, so later calls reuse it.
                if (string.IsNullOrWhiteSpace(hostingEnvironment.WebRootPath))
                {
                    hostingEnvironment.WebRootPath = DradarelPath.Combine(hostingEnvironment.ContentRootPath, "wwwroot");
                }
                // The root is normalised by GetFullPath and stripped of trailing separators so the
                // comparisons below work on one form.
                string uploadRoot = global::System.IO.Path.GetFullPath(DradarelPath.Combine(hostingEnvironment.WebRootPath, "UploadFiles"))
                    .TrimEnd(global::System.IO.Path.DirectorySeparatorChar, global::System.IO.Path.AltDirectorySeparatorChar);
                string path = global::System.IO.Path.GetFullPath(DradarelPath.Combine(hostingEnvironment.WebRootPath, scopeFolderPath));
                string trimmedPath = path.TrimEnd(global::System.IO.Path.DirectorySeparatorChar, global::System.IO.Path.AltDirectorySeparatorChar);
                // The target must be the root itself or lie below it. GetFullPath resolves "..",
                // so a SCOPE of "../../x" lands outside and is refused; appending the separator
                // stops a sibling such as UploadFilesOld from passing the prefix test.
                if (!string.Equals(trimmedPath, uploadRoot, StringComparison.Ordinal)
                    && !path.StartsWith(uploadRoot + global::System.IO.Path.DirectorySeparatorChar, StringComparison.Ordinal))
                {
                    ajaxResult.Type = AjaxResultType.Error;
                    ajaxResult.Content = "附件存储相对路径参数无效";
                    return ajaxResult;
                }
                // CreateDirectory also creates any missing intermediate folders.
                if (!global::System.IO.Directory.Exists(path))
                {
                    global::System.IO.Directory.CreateDirectory(path);
                }
                // GetFileName drops any directory part the client sent, so only the bare name is
                // used for storage and in the response.
                var fileName = global::System.IO.Path.GetFileName(uploadFilesInputDto.file.FileName);
                // The stored name puts the Unix time in milliseconds before the extension, so
                // "a.pdf" becomes "a_<ms>.pdf"; FileMode.Create replaces an existing file of the
                // same name.
                string fileServerName = global::System.IO.Path.GetFileNameWithoutExtension(fileName) + "_" + new DateTimeOffset(DateTime.Now).ToUnixTimeMilliseconds() + global::System.IO.Path.GetExtension(fileName);
                string serverpath = DradarelPath.Combine(path, fileServerName); //名称
                using (var stream = new global::System.IO.FileStream(serverpath, global::System.IO.FileMode.Create))
                {
                    await uploadFilesInputDto.file.CopyToAsync(stream);
                }
                // Content carries the client file name; DOC_PATH is relative to the web root with
                // a leading slash, DOC_URL prefixes the configured server URL, and DOC_CODE is a
                // fresh GUID that this path does not store.
                ajaxResult.Type = AjaxResultType.Success;
                ajaxResult.Content = fileName;
                string DOC_PATH = "/" + scopeFolderPath + "/" + fileServerName;
                string DOC_URL = GetServerUrl() + "/" + scopeFolderPath + "/" + fileServerName;
                ajaxResult.Data = new { DOC_PATH = DOC_PATH, DOC_URL = DOC_URL, DOC_CODE = Guid.NewGuid().ToString(), DOC_DATE = DateTime.Now };
            }
            else
            {

                //先获取【HT_DOC_ATTACHMENT_CON】附件配置
                HT_DOC_ATTACHMENT_CON docAttachmentCon = HT_DOC_ATTACHMENT_CONRepository.GetFirst(a => a.Id == uploadFilesInputDto.CON_CODE);
                if (docAttachmentCon == null)
                {
                    ajaxResult.Type = AjaxResultType.Error;
                    ajaxResult.Content = "根据属性CON_CODE[" + uploadFilesInputDto.CON_CODE + "]未检索到附件上传配置";
                    return ajaxResult;
                }

                //存储附件方式0：仅上传，无附件表存储，需要业务缺主键，1：关联附件表存储，2：关联自定义附件表存储
                if (docAttachmentCon.DOC_SAVE_TYPE != "0" && string.IsNullOrEmpty(uploadFilesInputDto.DOC_ORDER_KEY))
                {
                    ajaxResult.Type = AjaxResultType.Error;
                    ajaxResult.Content = "参数DOC_ORDER_KEY不能为空";
                    return ajaxResult;
                }

                // Save type "2" is checked after the order-key check, so such a request without
                // DOC_ORDER_KEY gets the order-key message first.
                if (docAttachmentCon.DOC_SAVE_TYPE == "2")
                {
                    ajaxResult.Type = AjaxResultType.Error;
                    ajaxResult.Content = "暂时不支持自定义附件表存储";
                    return ajaxResult;
                }

                //大小限制检查
                if (uploadFilesInputDto.file.Length > GetByteSize(docAttachmentCon.LIMIT_SIZE))
                {
                    ajaxResult.Type = AjaxResultType.Error;
                    ajaxResult.Content = "文件太大,最大不能超过" + (docAttachmentCon.LIMIT_SIZE ?? "10m");
                    return ajaxResult;
                }

                //内容类型检查
                string postfix = global::System.IO.Path.GetExtension(uploadFilesInputDto.file.FileName);
                // ALLOW_POSTFIX is searched as one string, ignoring case, so ".jpg,.png" accepts
                // ".PNG"; an empty or null list allows every extension.
                if (!string.IsNullOrEmpty(docAttachmentCon.ALLOW_POSTFIX) && docAttachmentCon.ALLOW_POSTFIX.IndexOf(postfix, StringComparison.OrdinalIgnoreCase) == -1)
                {
                    ajaxResult.Type = AjaxResultType.Error;
                    ajaxResult.Content = "只能上传后缀为[" + docAttachmentCon.ALLOW_POSTFIX + "]的文件";
                    return ajaxResult;
                }
                // Folder layout is UploadFiles/<business code>/<table code>/<local date as
                // yyyyMMdd>/<type code, or the config Id when that is null>; these parts come from
                // the stored configuration, not from the request.
                string scopeFolderPath = "UploadFiles" + "/" + docAttachmentCon.DOC_BUSINESS_CODE + "/" + docAttachmentCon.BUSINESS_TABLE_CODE + "/" + DateTime.Now.ToString("yyyyMMdd") + "/" + (docAttachmentCon.DOC_TYPE_CODE ?? docAttachmentCon.Id);
                if (string.IsNullOrWhiteSpace(hostingEnvironment.WebRootPath))
                {
                    hostingEnvironment.WebRootPath = DradarelPath.Combine(hostingEnvironment.ContentRootPath, "wwwroot");
                }
                string path = DradarelPath.Combine(hostingEnvironment.WebRootPath, scopeFolderPath);
                if (!global::System.IO.Directory.Exists(path))
                {
                    global::System.IO.Directory.CreateDirectory(path);
                }
                var fileName = global::System.IO.Path.GetFileName(uploadFilesInputDto.file.FileName);
                // Same naming rule as the SCOPE path: original name, underscore, Unix
                // milliseconds, extension.
                string fileServerName = global::System.IO.Path.GetFileNameWithoutExtension(fileName) + "_" + new DateTimeOffset(DateTime.Now).ToUnixTimeMilliseconds() + global::System.IO.Path.GetExtension(fileName);
                string serverpath = DradarelPath.Combine(path, fileServerName); //名称
                using (var stream = new global::System.IO.FileStream(serverpath, global::System.IO.FileMode.Create))
                {
                    await uploadFilesInputDto.file.CopyToAsync(stream);
                }
                // The returned DOC_CODE stays a GUID unless save type "1" replaces it with the new
                // record's generated key.
                string docCode = Guid.NewGuid().ToString();
                if (docAttachmentCon.DOC_SAVE_TYPE == "1")
                {
                    HT_DOC_ATTACHMENTInputDto hT_DOC_ATTACHMENTInputDto = new HT_DOC_ATTACHMENTInputDto();
                    // The generated key is both the record Id and the DOC_CODE handed back, which
                    // DeleteFiles later expects.
                    hT_DOC_ATTACHMENTInputDto.Id = GenerateService.GenPrimaryKey();
                    docCode = hT_DOC_ATTACHMENTInputDto.Id;
                    hT_DOC_ATTACHMENTInputDto.DOC_DESC = fileName;
                    hT_DOC_ATTACHMENTInputDto.BUSINESS_TABLE_CODE = docAttachmentCon.BUSINESS_TABLE_CODE;
                    hT_DOC_ATTACHMENTInputDto.BUSINESS_TABLE_DESC = docAttachmentCon.BUSINESS_TABLE_DESC;
                    hT_DOC_ATTACHMENTInputDto.DOC_BUSINESS_CODE = docAttachmentCon.DOC_BUSINESS_CODE;
                    hT_DOC_ATTACHMENTInputDto.DOC_BUSINESS_DESC = docAttachmentCon.DOC_BUSINESS_DESC;
                    hT_DOC_ATTACHMENTInputDto.DOC_TYPE_CODE = docAttachmentCon.DOC_TYPE_CODE;
                    hT_DOC_ATTACHMENTInputDto.DOC_TYPE_DESC = docAttachmentCon.DOC_TYPE_DESC;
                    hT_DOC_ATTACHMENTInputDto.DOC_SERVER_NAME = fileServerName;
                    hT_DOC_ATTACHMENTInputDto.DOC_POSTFIX = postfix;
                    hT_DOC_ATTACHMENTInputDto.DOC_PATH = "/" + scopeFolderPath + "/" + fileServerName;
                    hT_DOC_ATTACHMENTInputDto.DOC_ORDER_KEY = uploadFilesInputDto.DOC_ORDER_KEY;
                    // DOC_ORDER_DESC falls back to a fixed placeholder text when the caller sends
                    // none.
                    hT_DOC_ATTACHMENTInputDto.DOC_ORDER_DESC = uploadFilesInputDto.DOC_ORDER_DESC ?? "暂无";
                    // DOC_SIZE is in kilobytes rounded to two places: 1536 bytes gives 1536 / 1024
                    // = 1.5.
                    hT_DOC_ATTACHMENTInputDto.DOC_SIZE = Math.Round(Convert.ToDecimal(uploadFilesInputDto.file.Length / 1024f), 2);
                    // The inherited Create replaces ajaxResult; an Error from it is returned as it
                    // is.
                    ajaxResult = await Create(new[] { hT_DOC_ATTACHMENTInputDto });
                    if (ajaxResult.Type == AjaxResultType.Error) { return ajaxResult; }
                }

                // After a successful Create, its Type, Content and Data are overwritten with the
                // upload details.
                ajaxResult.Type = AjaxResultType.Success;
                ajaxResult.Content = fileName;
                string DOC_PATH = "/" + scopeFolderPath + "/" + fileServerName;
                string DOC_URL = GetServerUrl() + "/" + scopeFolderPath + "/" + fileServerName;
                ajaxResult.Data = new { DOC_PATH = DOC_PATH, DOC_URL = DOC_URL, DOC_CODE = docCode, DOC_DATE = DateTime.Now };
            }
            return ajaxResult;
        }

        /// <summary>
        /// 查询附件列表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ModuleInfo()]
        [Description("查询附件列表")]
        [LoggedIn]
        public virtual AjaxResult QueryFileList(UploadFilesInputDto uploadFilesInputDto)
        {
            // Needs CON_CODE, an existing configuration whose save type is neither "0" nor "2",
            // and DOC_ORDER_KEY, checked in that order; each failure returns Error with its own
            // message.
            AjaxResult ajaxResult = new AjaxResult();
            ajaxResult.Type = AjaxResultType.Error;

            if (string.IsNullOrEmpty(uploadFilesInputDto.CON_CODE))
            {
                ajaxResult.Type = AjaxResultType.Error;
                ajaxResult.Content = "附件存储配置标识参数不能为空";
                return ajaxResult;
            }

            //先获取【HT_DOC_ATTACHMENT_CON】附件配置
            HT_DOC_ATTACHMENT_CON docAttachmentCon = HT_DOC_ATTACHMENT_CONRepository.GetFirst(a => a.Id == uploadFilesInputDto.CON_CODE);
            if (docAttachmentCon == null)
            {
                ajaxResult.Type = AjaxResultType.Error;
                ajaxResult.Content = "根据属性CON_CODE[" + uploadFilesInputDto.CON_CODE + "]未检索到附件上传配置";
                return ajaxResult;
            }

            //存储附件方式0：仅上传，无附件表存储，需要业务缺主键，1：关联附件表存储，2：关联自定义附件表存储
            if (docAttachmentCon.DOC_SAVE_TYPE == "0" || docAttachmentCon.DOC_SAVE_TYPE == "2")
            {
                ajaxResult.Type = AjaxResultType.Error;
                ajaxResult.Content = "暂时不支持对当前附件存储类型的附件列表查询";
                return ajaxResult;
            }
            if (string.IsNullOrEmpty(uploadFilesInputDto.DOC_ORDER_KEY))
            {
                ajaxResult.Type = AjaxResultType.Error;
                ajaxResult.Content = "参数DOC_ORDER_KEY不能为空";
                return ajaxResult;
            }
            // Rows are matched on DOC_ORDER_KEY alone, not also on the configuration, read without
            // tracking and mapped to output DTOs.
            var data = Repository.QueryAsNoTracking(a => a.DOC_ORDER_KEY== uploadFilesInputDto.DOC_ORDER_KEY).ToOutput<HT_DOC_ATTACHMENT, HT_DOC_ATTACHMENTOutputDto>().ToList();
            if (data != null && data.Count() > 0)
            {
                // DOC_URL is rebuilt on every query from the configured server URL plus the stored
                // DOC_PATH, which UploadFiles saves with a leading "/".
                data.ForEach(a=>a.DOC_URL = GetServerUrl() + a.DOC_PATH);
            }
            ajaxResult.Type = AjaxResultType.Success;
            ajaxResult.Content = "查询附件列表信息成功";
            ajaxResult.Data = data;
            return ajaxResult;
        }


        /// <summary>
        /// 删除附件
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ModuleInfo()]
        [Description("删除附件")]
        [UnitOfWork]
        [LoggedIn]
        public virtual async Task<AjaxResult> DeleteFiles( UploadFilesInputDto uploadFilesInputDto)
        {
            // Runs the same CON_CODE and save-type checks as QueryFileList, then needs DOC_CODE,
            // the record key UploadFiles returns for save type "1".
            AjaxResult ajaxResult = new AjaxResult();
            ajaxResult.Type = AjaxResultType.Error;

            if (string.IsNullOrEmpty(uploadFilesInputDto.CON_CODE))
            {
                ajaxResult.Type = AjaxResultType.Error;
                ajaxResult.Content = "附件存储配置标识参数不能为空";
                return ajaxResult;
            }

            //先获取【HT_DOC_ATTACHMENT_CON】附件配置
            HT_DOC_ATTACHMENT_CON docAttachmentCon = HT_DOC_ATTACHMENT_CONRepository.GetFirst(a => a.Id == uploadFilesInputDto.CON_CODE);
            if (docAttachmentCon == null)
            {
                ajaxResult.Type = AjaxResultType.Error;
                ajaxResult.Content = "根据属性CON_CODE[" + uploadFilesInputDto.CON_CODE + "]未检索到附件上传配置";
                return ajaxResult;
            }

            //存储附件方式0：仅上传，无附件表存储，需要业务缺主键，1：关联附件表存储，2：关联自定义附件表存储
            if (docAttachmentCon.DOC_SAVE_TYPE == "0" || docAttachmentCon.DOC_SAVE_TYPE == "2")
            {
                ajaxResult.Type = AjaxResultType.Error;
                ajaxResult.Content = "暂时不支持对当前附件存储类型的附件删除";
                return ajaxResult;
            }
            if (string.IsNullOrEmpty(uploadFilesInputDto.DOC_CODE))
            {
                ajaxResult.Type = AjaxResultType.Error;
                ajaxResult.Content = "附件主键参数DOC_CODE不能为空";
                return ajaxResult;
            }
            // Deletion goes to the inherited Delete with that single key, and its AjaxResult is
            // returned unchanged.
            ajaxResult = await Delete(new[] { uploadFilesInputDto.DOC_CODE });
            return ajaxResult;

        }
        /// <summary>
        /// NonAction keeps these helpers from being routed as endpoints.
        /// </summary>
        [NonAction]
        public long GetByteSize(string limitSize)
        {
            //默认10M
            long DefaultSize = 1024 * 1024 * 10;
            long size;
            // The last two characters are taken as the unit and the rest must parse as a long:
            // "512kb" gives 524288 and "5MB" gives 5242880. Anything else, such as "10m" (unit
            // "0m"), "2gb" or "abc", keeps the default of 10 × 1024 × 1024 = 10485760 bytes.
            if (!string.IsNullOrEmpty(limitSize) && limitSize.Length > 2 && long.TryParse(limitSize.Substring(0, limitSize.Length - 2), out size))
            {
                if (limitSize.EndsWith("kb", StringComparison.OrdinalIgnoreCase))
                {
                    DefaultSize = size * 1024;
                }
                else if (limitSize.EndsWith("mb", StringComparison.OrdinalIgnoreCase))
                {
                    DefaultSize = size * 1024 * 1024;
                }
            }
            return DefaultSize;
        }

        [NonAction]
        public string GetServerUrl()
        {
            // Reads the server URL from configuration on every call; when the key is missing the
            // indexer gives null, and string concatenation then leaves only the path.
            return ServiceProvider.GetService<IConfiguration>()[$"JalleLor:JalleLorDoc:Accachment:ServerUrl"];
        }
    }
}

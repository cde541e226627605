/*
 * Maintains the attachment storage configurations, string-keyed HT_DOC_ATTACHMENT_CON records that
 * DocAttachmentApiService looks up by Id from CON_CODE to decide save type, size limit, allowed
 * extensions and folder layout.
 */
using JalleLor.Doc.Attachment.Dtos;
using JalleLor.Doc.Attachment.Entities;
using Microsoft.AspNetCore.Mvc;
using OSharp.AspNetCore;
using OSharp.AspNetCore.Mvc.Filters;
using OSharp.AspNetCore.UI;
using OSharp.Authorization.Modules;
using OSharp.Data;
using OSharp.Entity;
using OSharp.Filter;
using System;
using System.ComponentModel;

namespace JalleLor.Application.Doc.Attachment
{
    /// <summary>
    /// 业务文档接口配置服务
    /// </summary>
    [ModuleInfo]
    [Description("文档管理-附件存储配置")]
    public class DocAttachmentConApiService : DocApiService<HT_DOC_ATTACHMENT_CON, HT_DOC_ATTACHMENT_CONInputDto, HT_DOC_ATTACHMENT_CONOutputDto, string>
    {
        /// <summary>
        /// Forwards the provider only; no state is kept.
        /// </summary>
        public DocAttachmentConApiService(IServiceProvider provider)
            : base(provider)
        {
        }
    }
}

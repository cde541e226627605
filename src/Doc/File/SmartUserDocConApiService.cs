/*
 * Provides the user file-favourites records as a string-keyed CRUD service under the File module
 * position, with every endpoint inherited from DocApiService and no members besides the
 * constructor.
 */
using JalleLor.Doc.File.Dtos;
using JalleLor.Doc.File.Entities;
using OSharp.AspNetCore.Mvc.Filters;
using System;
using System.ComponentModel;
using JalleLor.Core.Utils;
using JalleLor.Core;
using OSharp.Filter;
using OSharp.Entity;
using OSharp.Data;
using OSharp.AspNetCore.UI;
using OSharp.AspNetCore;
using Microsoft.AspNetCore.Mvc;
using OSharp.Authorization.Modules;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Configuration;

namespace JalleLor.Application.Doc.File
{
    //文件收藏夹
    [ModuleInfo(Position = "File", PositionName = "版本文档管理")]
    [Description("文档管理-版本文档管理-文件收藏夹功能")]
    public class SmartUserDocConApiService : DocApiService<HT_SMART_USER_DOC_CON, HT_SMART_USER_DOC_CONInputDto, HT_SMART_USER_DOC_CONOutputDto, string>
    {
        /// <summary>
        /// The provider goes straight to DocApiService; this class keeps no state.
        /// </summary>
        public SmartUserDocConApiService(IServiceProvider provider)
            : base(provider)
        {
        }
    }
}

/*
 * Lists the icon files under the app menu folder of the web root so that a client can pick menu
 * icons. The constructor resolves the physical folder once. It fills in a web root under the
 * content root when none is set, and it uses ReplacePath to match the separators to the current
 * OS. ReadSmartMenuIcon walks each subfolder and adds one entry for the folder and one for each of
 * its files. It returns them as a flat list in an AjaxResult, and any failure comes back as an
 * Error result carrying the exception message.
 */
using JalleLor.Core.Utils;

using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;

using OSharp.AspNetCore.Mvc;
using OSharp.Authorization.Modules;

using System.ComponentModel;
using System.Runtime.InteropServices;

using JalleLor.Application.Sys;
using JalleLor.Framework.Extensions.Data;

namespace JalleLor.Application.System.Smart
{
    /// <summary>
    /// ApPL静态资源管理
    /// </summary>
    [Description("系统管理-APP静态文件管理")]
    [AreaInfo("System", Order = 3, Display = "系统管理")]
    [ModuleInfo(Position = "Smart", PositionName = "移动应用")]
    public class HT_SMART_SYS_STATIC_FILEApiService : JalleLor.Core.Service.DynamicServiceBase
    {
        private readonly IWebHostEnvironment hostingEnvironment;
        /// <summary>
        /// The path uses backslashes and a leading separator, so it can be appended straight to the
        /// web root. The same value, with its slashes turned forward, also prefixes the web paths
        /// sent to clients.
        /// </summary>
        private readonly string smartMenuBaseFolderPath = "\\UploadFiles\\Images\\App\\menu";
        private readonly string smartMenuFolderPath = "";
        private readonly bool _windows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

        /// <summary>
        /// 初始化一个<see cref="HT_SMART_SYS_STATIC_FILEApiService"/>类型的新实例
        /// </summary>
        public HT_SMART_SYS_STATIC_FILEApiService(IServiceProvider provider, IWebHostEnvironment environment) : base(provider)
        {
            hostingEnvironment = environment;
            if (string.IsNullOrWhiteSpace(hostingEnvironment.WebRootPath))
            {
                // The environment object itself is changed, so its WebRootPath stays set after
                // this constructor runs.
                hostingEnvironment.WebRootPath = ReplacePath(DradarelPath.Combine(hostingEnvironment.ContentRootPath, "wwwroot"));
            }
            // This is plain concatenation: the base path's leading backslash supplies the
            // separator. ReplacePath then converts every separator for the OS, so on Linux
            // "/srv/app/wwwroot" becomes "/srv/app/wwwroot/UploadFiles/Images/App/menu".
            smartMenuFolderPath = ReplacePath(hostingEnvironment.WebRootPath + smartMenuBaseFolderPath);
        }

        /// <summary>
        /// 读取菜单图标
        /// </summary>
        /// <returns></returns>
        [Description("获取菜单图标")]
        [HttpPost]
        [ModuleInfo]
        public AjaxResult ReadSmartMenuIcon()
        {
            AjaxResult result = new AjaxResult();
            // The result starts as Error, so only a full pass through the folder turns it into
            // Success.
            result.Type = AjaxResultType.Error;
            try
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(smartMenuFolderPath);
                // Only direct subfolders are read, so files lying straight in the menu folder and
                // deeper subfolders are not listed. A missing menu folder throws here and ends in
                // the catch below.
                var dirs = directoryInfo.GetDirectories();
                List<SmartMenuIcon> fileInfos = new List<SmartMenuIcon>();

                if (dirs != null && dirs.Length > 0)
                {
                    foreach (var dir in dirs)
                    {
                        // Each folder entry comes before its files in the list, and its
                        // DisPlayName, ParentFolderName and Extension stay unset.
                        fileInfos.Add(new SmartMenuIcon
                        {
                            Name = dir.Name,
                            Path = DradarelPath.Combine(smartMenuBaseFolderPath, dir.Name).Replace("\\", "/"),
                            IsFile = false
                        });
                        var files = dir.GetFiles();
                        foreach (var file in files)
                        {
                            SmartMenuIcon menu = new SmartMenuIcon();
                            menu.Name = file.Name;
                            // Paths are built from the base path rather than the physical folder,
                            // so they are web-relative. Their backslashes are turned forward
                            // whatever the OS.
                            menu.Path = DradarelPath.Combine(smartMenuBaseFolderPath, dir.Name, file.Name).Replace("\\", "/");
                            menu.IsFile = true;
                            // The display name drops the "DradarelMenu_" marker and the extension.
                            // Both replacements remove every occurrence, not only the prefix or
                            // the suffix. For example, "DradarelMenu_home.png" becomes "home".
                            menu.DisPlayName = file.Name.Replace(menu.SpecificMarkers, "");
                            // A file without an extension has none to drop.
                            if (file.Extension.Length > 0)
                            {
                                menu.DisPlayName = menu.DisPlayName.Replace(file.Extension, "");
                            }
                            menu.ParentFolderName = dir.Name;
                            menu.Extension = file.Extension;
                            fileInfos.Add(menu);
                        }
                    }
                }
                result.Type = AjaxResultType.Success;
                result.Data = fileInfos;
            }
            catch (Exception ex)
            {
                result.Type = AjaxResultType.Error;
                result.Content = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Returns an empty string for null or empty input. Otherwise it converts every separator
        /// to a backslash on Windows and to a forward slash elsewhere.
        /// </summary>
        private string ReplacePath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return "";
            }

            if (_windows)
            {
                return path.Replace("/", "\\");
            }
            else
            {
                return path.Replace("\\", "/");
            }
        }

        /// <summary>
        /// One row of the icon list, used both for folders (IsFile false) and for files (IsFile
        /// true).
        /// </summary>
        private class SmartMenuIcon
        {
            /// <summary>
            /// 目录名称
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// 排序显示文字
            /// </summary>
            public string DisPlayName { get; set; }

            /// <summary>
            /// 路径
            /// </summary>
            public string Path { get; set; }

            /// <summary>
            /// 是否为文件
            /// </summary>
            public bool IsFile { get; set; }

            public string Extension { get; set; }

            public string ParentFolderName { get; set; }

            /// <summary>
            /// The marker that is removed from file names to form DisPlayName.
            /// </summary>
            public string SpecificMarkers { get; set; } = "DradarelMenu_";
        }
    }
}

// Stand-in for the real-time tag database (RTDB/PHD server) that RtdbHttpService calls: the server
// cannot be had here, so the service reads its tags from a small data file (Rtdb/tags.json beside the
// program, from stubs/Rtdb/tags.json) and answers the same calls with real filtering and paging.
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using OSharp.Core.Packs;

namespace JalleLor.Framework.Http.Rtdb
{
    // Inside the namespace, so that it wins over the global OSharp.AspNetCore.UI.AjaxResult<T>.
    using JalleLor.Framework.Extensions.Data;

    /// <summary>The tags of the real-time database, read by page.</summary>
    public class RtdbHttpService
    {
        private static readonly Regex Clause = new Regex(@"\G\s*(\w+)\s+like\s+'((?:[^']|'')*)'\s*(?:or\b|$)", RegexOptions.IgnoreCase);

        private readonly List<TagProperty> _tags;

        public RtdbHttpService(string tagFile)
        {
            _tags = JsonConvert.DeserializeObject<List<TagProperty>>(File.ReadAllText(tagFile));
        }

        /// <summary>One page of the tags that match <paramref name="filter"/>, without their count.</summary>
        public Task<AjaxResult<List<TagProperty>>> GetTagPropertyListByPage(string filter, int pageIndex, int pageSize, string serverName)
            => Task.FromResult(Query(filter, pageIndex, pageSize, serverName, false));

        /// <summary>One page of the tags that match <paramref name="filter"/>, and how many match in all.</summary>
        public Task<AjaxResult<List<TagProperty>>> GetTagPropertyListByPageAndCount(string filter, int pageIndex, int pageSize, string serverName)
            => Task.FromResult(Query(filter, pageIndex, pageSize, serverName, true));

        private AjaxResult<List<TagProperty>> Query(string filter, int pageIndex, int pageSize, string serverName, bool count)
        {
            if (pageIndex < 1 || pageSize < 1)
            {
                return new AjaxResult<List<TagProperty>> { IsError = true, Message = "分页参数错误" };
            }
            IEnumerable<TagProperty> tags = _tags;
            if (!string.IsNullOrEmpty(serverName))
            {
                tags = tags.Where(t => string.Equals(t.SERVERNAME, serverName, StringComparison.OrdinalIgnoreCase)).ToList();
                if (!tags.Any())
                {
                    return new AjaxResult<List<TagProperty>> { IsError = true, Message = $"服务器{serverName}不存在" };
                }
            }
            // The filter is an SQL-like clause: "field like 'pattern'" terms joined by "or", % and _ as wildcards.
            var terms = new List<(PropertyInfo Field, Regex Pattern)>();
            string text = filter ?? "";
            int at = 0;
            for (Match match = Clause.Match(text, 0); match.Success && match.Length > 0; match = Clause.Match(text, at))
            {
                PropertyInfo field = typeof(TagProperty).GetProperty(match.Groups[1].Value.ToUpperInvariant());
                if (field == null)
                {
                    return new AjaxResult<List<TagProperty>> { IsError = true, Message = $"未知字段{match.Groups[1].Value}" };
                }
                string like = Regex.Escape(match.Groups[2].Value.Replace("''", "'")).Replace("%", ".*").Replace("_", ".");
                terms.Add((field, new Regex("^" + like + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline)));
                at = match.Index + match.Length;
            }
            if (!string.IsNullOrWhiteSpace(text[at..]))
            {
                return new AjaxResult<List<TagProperty>> { IsError = true, Message = $"过滤条件错误：{text[at..]}" };
            }
            List<TagProperty> found = tags.Where(t => terms.Count == 0 || terms.Any(c => c.Pattern.IsMatch((string)c.Field.GetValue(t) ?? "")))
                .OrderBy(t => t.NAME, StringComparer.Ordinal).ToList();
            return new AjaxResult<List<TagProperty>>
            {
                Data = found.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList(),
                Total = count ? found.Count : 0
            };
        }
    }

    /// <summary>Registers the tag database stand-in on the data file beside the program.</summary>
    public class RtdbPack : OsharpPack
    {
        public override IServiceCollection AddServices(IServiceCollection services)
        {
            return services.AddSingleton(_ => new RtdbHttpService(Path.Combine(AppContext.BaseDirectory, "Rtdb", "tags.json")));
        }
    }
}

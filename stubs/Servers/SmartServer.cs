// Stand-in for the "smart" server of the workplace (an outside server that cannot be had here),
// under /smart/. It keeps, per table (the controller of the path), the rows that callers add,
// update and delete, each owned by the user of the Authorization header, and answers lists from
// them: Get actions named "User" list the caller's rows, the others all rows; the value lists
// (..._VAL) answer the caller's rows of the matching ..._CON table.
using System.Text.Json;
using System.Text.Json.Nodes;

public static class SmartServer
{
    private record Row(string Owner, JsonObject Data);

    private static readonly Dictionary<string, List<Row>> Tables = new Dictionary<string, List<Row>>();

    // The overview KPIs that can be configured are the ones the users added.
    private static readonly Dictionary<string, string> SameTable = new Dictionary<string, string>
    {
        ["HT_SMART_KPI_CON"] = "HT_SMART_USER_OVERVIEW_KPI_CON",
        ["HT_SMART_USER_KPI_VAL"] = "HT_SMART_USER_KPI_CON",
        ["HT_SMART_USER_LIMS_VAL"] = "HT_SMART_USER_LIMS_CON"
    };

    public static void Map(WebApplication app)
    {
        app.MapMethods("/smart/{**path}", new[] { "GET", "POST" }, async (HttpContext context, string path) =>
        {
            string[] parts = (path ?? "").Trim('/').Split('/');
            if (parts.Length != 3 || parts[0] != "api")
            {
                return Results.NotFound();
            }
            string owner = context.Request.Headers.Authorization.ToString();
            owner = owner.StartsWith("Bearer ") ? owner[7..] : owner;
            string table = SameTable.GetValueOrDefault(parts[1], parts[1]), action = parts[2];
            JsonNode body = context.Request.ContentLength > 0 ? await JsonNode.ParseAsync(context.Request.Body) : null;
            lock (Tables)
            {
                List<Row> rows = Tables.TryGetValue(table, out var list) ? list : Tables[table] = new List<Row>();
                if (action.StartsWith("Get"))
                {
                    bool mine = action.Contains("User") || parts[1].EndsWith("_VAL");
                    IEnumerable<JsonObject> found = rows.Where(r => !mine || r.Owner == owner).Select(r => r.Data);
                    foreach (var (key, value) in context.Request.Query.Where(q => q.Key.StartsWith("str") && q.Value.ToString() != ""))
                    {
                        found = found.Where(r => r[key[3..]]?.ToString() == value.ToString());
                    }
                    return Results.Json(Page(found, body), (JsonSerializerOptions)null);
                }
                return Results.Json(Write(rows, owner, action, body), (JsonSerializerOptions)null);
            }
        });
    }

    /// <summary>Filters (Equal and Contains rules), sorts and pages the rows as a PageRequest asks.</summary>
    private static JsonObject Page(IEnumerable<JsonObject> rows, JsonNode request)
    {
        foreach (JsonNode rule in request?["FilterGroup"]?["Rules"]?.AsArray() ?? new JsonArray())
        {
            string field = rule["Field"]?.ToString(), value = rule["Value"]?.ToString();
            bool contains = rule["Operate"]?.ToString() is "11" or "Contains";
            if (!string.IsNullOrEmpty(field) && !string.IsNullOrEmpty(value))
            {
                rows = rows.Where(r => contains ? (r[field]?.ToString() ?? "").Contains(value) : r[field]?.ToString() == value);
            }
        }
        JsonNode page = request?["PageCondition"];
        foreach (JsonNode sort in (page?["SortConditions"]?.AsArray() ?? new JsonArray()).Reverse())
        {
            string field = sort["SortField"]?.ToString();
            rows = sort["ListSortDirection"]?.ToString() is "1" or "Descending"
                ? rows.OrderByDescending(r => r[field]?.ToString()) : rows.OrderBy(r => r[field]?.ToString());
        }
        List<JsonObject> all = rows.ToList();
        int index = Math.Max(page?["PageIndex"]?.GetValue<int>() ?? 1, 1), size = page?["PageSize"]?.GetValue<int>() ?? 0;
        IEnumerable<JsonObject> shown = size > 0 ? all.Skip((index - 1) * size).Take(size) : all;
        return new JsonObject { ["Rows"] = new JsonArray(shown.Select(r => r.DeepClone()).ToArray()), ["Total"] = all.Count };
    }

    /// <summary>Adds, updates or deletes the caller's rows; all or nothing.</summary>
    private static JsonObject Write(List<Row> rows, string owner, string action, JsonNode body)
    {
        static JsonObject Result(int type, string content) => new JsonObject { ["Type"] = type, ["Content"] = content };
        JsonNode[] items = body is JsonArray array ? array.ToArray() : Array.Empty<JsonNode>();
        Row Mine(string id) => rows.FirstOrDefault(r => r.Data["Id"]?.ToString() == id && r.Owner == owner);
        if (action.StartsWith("Add"))
        {
            foreach (JsonObject item in items.OfType<JsonObject>().Where(i => string.IsNullOrEmpty(i["Id"]?.ToString())))
            {
                item["Id"] = Guid.NewGuid().ToString("N");
            }
            string taken = items.Select(i => i["Id"]?.ToString()).FirstOrDefault(id => rows.Any(r => r.Data["Id"]?.ToString() == id));
            if (taken != null)
            {
                return Result(500, $"编号为“{taken}”的数据已存在");
            }
            rows.AddRange(items.OfType<JsonObject>().Select(i => new Row(owner, (JsonObject)i.DeepClone())));
            return Result(200, $"{items.Length}个信息添加成功");
        }
        string[] ids = items.Select(i => (i is JsonObject o ? o["Id"] : i)?.ToString()).ToArray();
        string missing = ids.FirstOrDefault(id => Mine(id) == null);
        if (missing != null || ids.Length == 0)
        {
            return Result(500, ids.Length == 0 ? "没有要操作的数据" : $"编号为“{missing}”的数据不存在");
        }
        if (action.StartsWith("Update"))
        {
            foreach (JsonObject item in items.OfType<JsonObject>())
            {
                JsonObject data = Mine(item["Id"].ToString()).Data;
                foreach (var (key, value) in item)
                {
                    data[key] = value?.DeepClone();
                }
            }
            return Result(200, $"{ids.Length}个信息更新成功");
        }
        if (action.StartsWith("Delete"))
        {
            rows.RemoveAll(r => r.Owner == owner && ids.Contains(r.Data["Id"]?.ToString()));
            return Result(200, $"{ids.Length}个信息删除成功");
        }
        return Result(500, $"未知的操作“{action}”");
    }
}

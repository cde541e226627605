// Stand-in for the MES server (an outside server that cannot be had here), under /mes/. It keeps
// the readings that are posted to it (api/KPI/addConData: conName, orgCode, RPT_VAL, RPT_DATE, as
// the plant would send them) and answers api/KPI/getConData with the readings of a KPI at an
// organisation, the latest first.
using System.Text.Json.Nodes;

public static class MesServer
{
    private static readonly List<JsonObject> Readings = new List<JsonObject>();

    public static void Map(WebApplication app)
    {
        app.MapPost("/mes/{**path}", async (HttpContext context, string path) =>
        {
            if ((path ?? "").Trim('/') != "api/KPI/addConData" || await JsonNode.ParseAsync(context.Request.Body) is not JsonObject reading
                || string.IsNullOrEmpty(reading["conName"]?.ToString()))
            {
                return Results.Json(new JsonObject { ["Type"] = 500, ["Content"] = "读数需要 conName" });
            }
            lock (Readings)
            {
                Readings.Add(reading);
            }
            return Results.Json(new JsonObject { ["Type"] = 200, ["Content"] = "添加成功" });
        });
        app.MapGet("/mes/{**path}", (string path, string conName, string orgCode) =>
        {
            if ((path ?? "").Trim('/') != "api/KPI/getConData")
            {
                return Results.NotFound();
            }
            lock (Readings)
            {
                JsonNode[] data = Readings.Where(r => r["conName"]?.ToString() == conName && (r["orgCode"]?.ToString() ?? "") == (orgCode ?? ""))
                    .Reverse().Select(r => new JsonObject { ["RPT_VAL"] = r["RPT_VAL"]?.DeepClone(), ["RPT_DATE"] = r["RPT_DATE"]?.DeepClone() }).ToArray();
                return Results.Json(new JsonObject { ["Type"] = 200, ["Content"] = $"{data.Length}条读数", ["Data"] = new JsonArray(data) });
            }
        });
    }
}

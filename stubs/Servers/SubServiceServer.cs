// Stand-in for the program's sub-services (other programs whose settings this one pushes; they
// cannot be had here), under /sub/. A POST to /sub/{route} is a settings push: with ?paths= it
// replaces those dotted sections of the settings kept for that route, without paths it replaces
// them all; a GET of /sub/{route} reads them back. Beside HTTP, the sub-services accept a plain TCP
// connect on 127.0.0.1 at the port the setting SubService:TcpPort names (5101 when unset), which
// is what the overview's connection check probes.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;

public static class SubServiceServer
{
    private static readonly ConcurrentDictionary<string, JsonObject> Settings = new();

    public static void Map(WebApplication app)
    {
        app.MapPost("/sub/{**route}", async (HttpContext context, string route) =>
        {
            if (await JsonNode.ParseAsync(context.Request.Body) is not JsonObject pushed)
            {
                return Results.BadRequest("配置必须是JSON对象");
            }
            string[] paths = context.Request.Query["paths"].Where(p => !string.IsNullOrEmpty(p)).ToArray();
            JsonObject kept = Settings.GetOrAdd(route ?? "", _ => new JsonObject());
            lock (kept)
            {
                if (paths.Length == 0)
                {
                    kept.Clear();
                    foreach (var (name, value) in pushed.ToList())
                    {
                        kept[name] = value?.DeepClone();
                    }
                }
                foreach (string path in paths)
                {
                    string[] names = path.Split('.');
                    JsonNode from = names.Aggregate((JsonNode)pushed, (node, name) => node?[name]);
                    JsonObject to = kept;
                    foreach (string name in names[..^1])
                    {
                        to = to[name] as JsonObject ?? (JsonObject)(to[name] = new JsonObject());
                    }
                    to[names[^1]] = from?.DeepClone();
                }
            }
            return Results.Text($"配置已保存:{(paths.Length == 0 ? "全部" : string.Join(",", paths))}");
        });
        app.MapGet("/sub/{**route}", (string route) =>
            Settings.TryGetValue(route ?? "", out JsonObject kept) ? Results.Text(kept.ToJsonString(), "application/json") : Results.NotFound());

        var listener = new TcpListener(IPAddress.Loopback, int.Parse(app.Configuration["SubService:TcpPort"] ?? "5101"));
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (true)
            {
                using TcpClient client = await listener.AcceptTcpClientAsync();
            }
        });
    }
}

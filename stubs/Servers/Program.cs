// Stand-in for the outside HTTP servers that the program calls (they cannot be had here). Each
// server is a static class in this folder with a `Map(WebApplication app)` method that maps its
// routes under its own path prefix and answers from state built from what callers send. It
// listens on 127.0.0.1 only (http://127.0.0.1:5100 unless --urls says otherwise).
using System.Reflection;

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://127.0.0.1:5100");
WebApplication app = builder.Build();
foreach (MethodInfo map in typeof(Program).Assembly.GetTypes()
    .Select(t => t.GetMethod("Map", BindingFlags.Public | BindingFlags.Static, new[] { typeof(WebApplication) }))
    .Where(m => m != null))
{
    map.Invoke(null, new object[] { app });
}
app.Run();

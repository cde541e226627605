/*
 * Builds the web host with OSharp services, an in-memory distributed cache, bearer sign-in and API
 * controllers that use Newtonsoft JSON. Static files are served before the authentication
 * middleware, so they need no sign-in.
 */
using JalleLor.Core;
using JalleLor.Stubs.Identity;
using Microsoft.AspNetCore.StaticFiles;
using Newtonsoft.Json.Serialization;
using OSharp.AspNetCore;

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
builder.Services.AddOSharp();
// Backs IDistributedCache with process memory, so cached entries belong to one process and are
// lost on restart.
builder.Services.AddDistributedMemoryCache();
builder.Services.AddBearerUserSignIn();
builder.Services.AddApiServices()
    .AddNewtonsoftJson(options => options.SerializerSettings.ContractResolver = new DefaultContractResolver());

WebApplication app = builder.Build();
// Upgrade packages (api/System/HT_SMART_SYS_UPGRADEPACKAGE/Publish) and the iOS install manifest.
app.UseStaticFiles(new StaticFileOptions
{
    ContentTypeProvider = new FileExtensionContentTypeProvider
    {
        Mappings =
        {
            [".apk"] = "application/vnd.android.package-archive",
            [".ipa"] = "application/octet-stream",
            [".wgt"] = "application/widget",
            [".plist"] = "application/xml"
        }
    }
});
app.UseOSharp();
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();
app.Run();

public partial class Program
{
}

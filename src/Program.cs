using JalleLor.Core;
using JalleLor.Stubs.Identity;
using Newtonsoft.Json.Serialization;
using OSharp.AspNetCore;

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
builder.Services.AddOSharp();
builder.Services.AddDistributedMemoryCache();
builder.Services.AddBearerUserSignIn();
builder.Services.AddApiServices()
    .AddNewtonsoftJson(options => options.SerializerSettings.ContractResolver = new DefaultContractResolver());

WebApplication app = builder.Build();
app.UseStaticFiles();
app.UseOSharp();
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();
app.Run();

public partial class Program
{
}

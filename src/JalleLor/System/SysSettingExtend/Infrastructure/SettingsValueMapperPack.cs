using System.Text;
using Mapster;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OSharp.Core.Packs;

namespace JalleLor.System.SysSettingExtend.Infrastructure
{
    /// <summary>
    /// The settings tables keep their JSON values (S_VAL) as UTF-8 bytes, their DTOs as JSON objects:
    /// teaches the mapper both ways.
    /// </summary>
    public class SettingsValueMapperPack : OsharpPack
    {
        public override IServiceCollection AddServices(IServiceCollection services)
        {
            TypeAdapterConfig<JObject, byte[]>.NewConfig().MapWith(json => ToBytes(json));
            TypeAdapterConfig<byte[], JObject>.NewConfig().MapWith(bytes => ToJson(bytes));
            return services;
        }

        public static byte[] ToBytes(JObject json) => json == null ? null : Encoding.UTF8.GetBytes(json.ToString(Formatting.None));

        public static JObject ToJson(byte[] bytes) => bytes == null ? null : JObject.Parse(Encoding.UTF8.GetString(bytes));
    }
}

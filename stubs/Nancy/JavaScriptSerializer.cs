// Stand-in for Nancy's JavaScriptSerializer (Nancy is not served here): JSON text to and from
// objects, handed on to Newtonsoft.Json.
using Newtonsoft.Json;

namespace Nancy.Json
{
    public class JavaScriptSerializer
    {
        public string Serialize(object obj) => JsonConvert.SerializeObject(obj);

        public T Deserialize<T>(string input) => JsonConvert.DeserializeObject<T>(input);
    }
}

/*
 * Reads the caller's token from the current HTTP context once, at construction. It then calls a
 * backend service through RestClient and parses the reply as a JObject. When no base address is
 * given, it falls back to the configuration value "smartUrls". Both query methods build a fresh
 * RestClient and store it in the public field. Both return null on any exception, whether from the
 * network, a non-success status or an unparsable reply.
 */
using JalleLor.Workplace.Base;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OSharp.Data;
using System;

namespace JalleLor.Workplace.Helper
{
    public class GetDataHelper
    {
        public RestClient _restClient;

        private string token;
        public GetDataHelper(HttpContext httpContext)
        {           
            // Prefers the access_token saved under the Bearer scheme, blocking on the async call.
            // Otherwise it takes the raw Authorization header, which keeps any scheme prefix. A
            // missing header casts to null, and then no header is sent.
            token = httpContext.GetTokenAsync("Bearer", "access_token").Result??(string)httpContext.Request.Headers["Authorization"];
        }


        /// <summary>
        /// 使用查询参数查询
        /// </summary>
        /// <param name="url">方法名</param>
        /// <param name="qp">查询参数</param>
        /// <returns></returns>
        public JObject getDataByQueryParam(string url, object qp, String smartUrl = "")
        {
            IConfiguration config = Singleton<IConfiguration>.Instance;
            try
            {
                if (string.IsNullOrEmpty(smartUrl))
                {
                    smartUrl = config["smartUrls"];
                }
                _restClient = new RestClient(smartUrl, token);
                string postData = JsonConvert.SerializeObject(qp);
                // qp is serialized to JSON and sent as the POST body. A reply that cannot be read
                // as a JSON object ends in the catch and returns null.
                return JsonConvert.DeserializeObject<JObject>(_restClient.Post(postData, url));

            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// 使用URL为参数查询
        /// </summary>
        /// <param name="url">方法名</param>
        /// <param name="strUrl">服务地址</param>
        /// <returns></returns>
        public JObject GetbyUrl(string url, string strUrl = "")
        {
            try
            {
                IConfiguration config = Singleton<IConfiguration>.Instance;
                if (string.IsNullOrEmpty(strUrl))
                {
                    strUrl = config["smartUrls"];
                }
                _restClient = new RestClient(strUrl, token);
                // The url is appended to the base address as the path of a GET request with no
                // body.
                return JsonConvert.DeserializeObject<JObject>(_restClient.Get(url));
            }
            catch (Exception ex)
            {
                return null;
            }

        }
    }
}

/*
 * Sends synchronous HTTP requests with HttpWebRequest to a path joined under one fixed base
 * address, and returns the whole response body decoded as UTF-8. Get sends no body. Post, Put and
 * Delete encode the given string as UTF-8, send it as application/json with Content-Length set,
 * and follow at most one redirect. The base address and token are fixed in the constructor, so one
 * instance serves one service and one caller identity. Each call opens and closes its own request
 * and response, and no state changes between calls.
 */
using System.IO;
using System.Net;
using System.Text;

namespace JalleLor.Workplace.Base
{
    /// <summary>
    /// 接口请求
    /// </summary>
    public class RestClient
    {
        /// <summary>
        /// Sent unchanged as the Authorization header value, so it must already carry any scheme
        /// prefix the server expects, such as "Bearer ". When it is null or empty, no header is
        /// sent.
        /// </summary>
        private string token;
        /// <summary>
        /// 初始化方法
        /// </summary>
        /// <param name="baseUri"></param>
        /// <param name="token"></param>
        public RestClient(string baseUri, string token=null)
        {
            this.BaseUri = baseUri;
            this.token = token;
        }       
        /// <summary>
        /// Joined to each request path with a single "/": base "A" and path "b/c" give "A/b/c". A
        /// base that already ends in "/" therefore yields a double slash.
        /// </summary>
        private string BaseUri;
        /// <summary>
        /// GET请求
        /// </summary> 
        /// <param name="uri"></param> 
        /// <returns></returns>
        public string  Get(string uri)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format("{0}/{1}", BaseUri,uri));
            if (!string.IsNullOrEmpty(token))
            {
                request.Headers.Add(HttpRequestHeader.Authorization,token);
            }
            // GetResponse is where the request is actually sent. With HttpWebRequest, a
            // non-success status code surfaces as a WebException, and nothing here catches it, so
            // it reaches the caller.
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
            string result= sr.ReadToEnd();
            // Closing the reader and then the response frees the underlying connection for reuse.
            sr.Close();
            response.Close();
            return result;
        }
        public string Post(string data, string uri)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format("{0}/{1}", BaseUri, uri));//创建请求对象
            // A null data string makes GetBytes throw ArgumentNullException before any request is
            // sent.
            byte[] bytes = Encoding.GetEncoding("UTF-8").GetBytes(data);//设置编码格式
            request.Method = "POST";
            if (!string.IsNullOrEmpty(token))
            {
                request.Headers.Add(HttpRequestHeader.Authorization, token);
            }
            // ContentLength has to be set before GetRequestStream is called, and the body written
            // below is exactly this many bytes.
            request.ContentLength = bytes.Length;
            request.ContentType = "application/json";
            // With automatic redirects on, at most one redirect is followed. A further redirect
            // fails the call with a WebException.
            request.MaximumAutomaticRedirections = 1;
            request.AllowAutoRedirect = true;
            Stream writer = request.GetRequestStream();//写入参数
            writer.Write(bytes, 0, bytes.Length); 
            // The request stream is closed before GetResponse so that the complete body has been
            // handed over before the reply is awaited.
            writer.Close();
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();//发送请求并获取相应回应数据
            StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);//直到request.GetResponse()程序才开始向目标网页发送Post请求
            string result = sr.ReadToEnd();
            sr.Close();
            response.Close();
            return result;
        }
        /// <summary>
        /// Same sequence as Post, using the PUT method.
        /// </summary>
        public string Put(string data, string uri)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format("{0}/{1}", BaseUri, uri));//根据传入的URL排序创建请求
            byte[] arr = Encoding.GetEncoding("UTF-8").GetBytes(data);//用UTF-8的方式，把传入的参数转成二进制数据
            request.Method = "PUT";
            if (!string.IsNullOrEmpty(token))
            {
                request.Headers.Add(HttpRequestHeader.Authorization, token);
            }
            request.ContentLength = arr.Length;
            request.ContentType = "application/json";
            request.MaximumAutomaticRedirections = 1;
            request.AllowAutoRedirect = true;
            Stream writer = request.GetRequestStream();//把参数arr写入数据流
            writer.Write(arr, 0, arr.Length);
            writer.Close();
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();//返回响应，用StreamReader读取响应流的内容
            StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
            string result = sr.ReadToEnd();
            sr.Close();
            response.Close();
            return result;
        }
        /// <summary>
        /// Same sequence as Post, but sends a DELETE request that also carries the JSON body.
        /// </summary>
        public string Delete(string data, string uri)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format("{0}/{1}", BaseUri, uri));//根据传入的URL排序创建请求
            byte[] arr = Encoding.GetEncoding("UTF-8").GetBytes(data);//用UTF-8的方式，把传入的参数转成二进制数据
            request.Method = "DELETE";
            if (!string.IsNullOrEmpty(token))
            {
                request.Headers.Add(HttpRequestHeader.Authorization, token);
            }
            request.ContentLength = arr.Length;
            request.ContentType = "application/json";
            request.MaximumAutomaticRedirections = 1;
            request.AllowAutoRedirect = true;
            Stream writer = request.GetRequestStream();//把参数arr写入数据流
            writer.Write(arr, 0, arr.Length);
            writer.Close();
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();//返回响应，用StreamReader读取响应流的内容 
            StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
            string result = sr.ReadToEnd();
            sr.Close();
            response.Close();
            return result;
        }
    }
}

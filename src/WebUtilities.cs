/*
 * Sends signed HTTP requests and turns JSON responses into objects. ExecuteRequest serializes the
 * body with JsonUtilities and calls DoHttpRequest. DoHttpRequest builds the request through
 * CreateHttpRequest, which adds an OAuth header from OAuthHelper and a client version header, then
 * HTML-decodes the trimmed response text before it is deserialized. PostFile uploads a stream the
 * same way, and ConstructUri fills a URI template with encoded values. Most failures end as a
 * logged warning and an empty or default result, but PostFile lets network errors reach its
 * caller.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using Autodesk.SmartMonkey.Utility.PerformanceTuning;
using log4net;
using System.Web;
using Autodesk.SmartMonkey.Utility.Log;
using Autodesk.SmartMonkey.Version;

namespace Autodesk.SmartMonkey.Utility
{
    public class WebUtilities
    {
        private static readonly ILog s_logger = LogFactory.GetLogger(typeof(WebUtilities));

        /// <summary>
        /// Encodes the values in place before formatting, so a caller's array is changed. A null
        /// template or values array gives an empty string, as does a format error such as a
        /// placeholder index beyond the values.
        /// </summary>
        public static string ConstructUri(string serviceTemplate, params object[] values)
        {
            if (string.IsNullOrEmpty(serviceTemplate) || values == null)
            {
                return string.Empty;
            }

            try
            {
                EncodeValues(values);

                return string.Format(serviceTemplate, values);
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(typeof(WebUtilities),
                    string.Format("Failed to ConstructUri {0}", serviceTemplate), ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Only a GET or POST with a null body, or a POST with a body, sends a request. Any other
        /// combination leaves jsonStr null and returns default(ResponseType) without contacting the
        /// server.
        /// </summary>
        public static ResponseType ExecuteRequest<ResponseType, RequestType>(string uri, RequestType requestBody, HttpMethod httpMethod)
        {
            if (string.IsNullOrEmpty(uri))
            {
                return default(ResponseType);
            }
            string jsonStr = null;
            try
            {
                if (requestBody == null)
                {
                    if (httpMethod == HttpMethod.Post)
                    {
                        jsonStr = DoHttpRequest(uri, null, "application/json; charset=utf-8", httpMethod);
                    }
                    else if(httpMethod == HttpMethod.Get)
                    {
                        jsonStr = DoHttpRequest(uri, null, "application/json; charset=utf-8", httpMethod);
                    }
                }
                else if (httpMethod == HttpMethod.Post)
                {
                    jsonStr = DoHttpRequest(uri, Encoding.UTF8.GetBytes
                        (JsonUtilities.ObjToJson<RequestType>(requestBody)), "application/json; charset=utf-8", httpMethod);
                }

                // DoHttpRequest yields null on failure and empty when signed out; both give
                // default rather than a deserialization attempt.
                if (string.IsNullOrEmpty(jsonStr))
                {
                    return default(ResponseType);
                }
                return JsonUtilities.JsonToObj<ResponseType>(jsonStr);
            }
            catch(Exception ex)
            {
                LogUtilities.LogWarn(typeof(WebUtilities), ex.ToString(), ex);
                return default(ResponseType);
            }
        }

        /// <summary>
        /// Sends the stream as the body, with ContentLength taken from stream.Length, so the stream
        /// must be seekable and positioned at its start, since copying begins at the current
        /// position.
        /// </summary>
        public static string PostFile(string url, Stream stream, string fileType)
        {
            using (new ScopePerformanceCounter(string.Format("PostJsonStreamRequest: {0}", url), "Response time", s_logger))
            {
                HttpWebRequest httpRequest = CreateHttpRequest(url, HttpMethod.Post, fileType);
                // Returns empty when signing fails, before any bytes are read from the stream.
                if (httpRequest == null)
                {
                    return string.Empty;
                }

                httpRequest.AllowWriteStreamBuffering = true;
                httpRequest.ContentLength = stream.Length;
                // 300000 ms is five minutes, five times the timeout in DoHttpRequest.
                httpRequest.Timeout = 300000;
                using (Stream requestStream = httpRequest.GetRequestStream())
                {
                    stream.CopyTo(requestStream);

                    using (WebResponse webResponse = httpRequest.GetResponse())
                    using (Stream webStream = webResponse.GetResponseStream())
                    using (StreamReader responseReader = new StreamReader(webStream))
                    {
                        // The response text is trimmed and HTML-decoded, so "&amp;" becomes "&",
                        // matching DoHttpRequest.
                        return responseReader == null ? null : HttpUtility.HtmlDecode(responseReader.ReadToEnd().Trim());
                    }
                }
            }          
        }

        private static void EncodeValues(params object[] values)
        {
            if (values != null)
            {
                int len = values.Length;
                // Starts at index 1, so the first value is inserted unencoded. For example,
                // ("{0}/items?name={1}", host, "a b") keeps host as is and encodes only the second
                // value. Nulls stay null and format as empty.
                for (int i = 1; i < len; i++)
                {
                    values[i] = (values[i] == null) ? values[i] : CommonUtilities.EncodeQueryString(values[i].ToString());
                }
            }
        }

        private static HttpWebRequest CreateHttpRequest(string uri, HttpMethod method, string contentType)
        {
            // The signature is computed over the full uri including its query. An empty header,
            // which comes from a signed-out user or a malformed uri, is logged as signed out.
            string authorization = OAuthHelper.GetSignedUrl(uri, method.ToString().ToUpper());
            
            if (string.IsNullOrEmpty(authorization))
            {
                LogUtilities.LogWarn(typeof(WebUtilities), "User already signed out, cannot access: " + uri, null);
                return null;
            }

            HttpWebRequest httpRequest = WebRequest.CreateHttp(uri);
            httpRequest.Headers.Add("Authorization", authorization);
            httpRequest.Headers.Add("ClientVersion", VersionManager.GetClientVersion().ToString());
            // HttpMethod.ToString gives the method name, such as "POST", which is used both for
            // signing, upper-cased, and as the request verb.
            httpRequest.Method = method.ToString();
            httpRequest.ContentType = contentType;

            return httpRequest;
        }

        private static string DoHttpRequest(string uri, byte[] json, string contentType, HttpMethod method)
        {
            using (new ScopePerformanceCounter(string.Format("DoHttpRequest: {0}", uri), "Response time", s_logger))
            {
                try
                {
                    // Sets the process-wide default connection limit on every call, which affects
                    // later ServicePoint connections, not just this request.
                    ServicePointManager.DefaultConnectionLimit = 1000;
                    HttpWebRequest httpRequest = CreateHttpRequest(uri, method, contentType);
                    if (httpRequest == null)
                    {
                        return string.Empty;
                    }

                    // 60000 ms is one minute. A timeout surfaces as a WebException that is logged
                    // below and returns null.
                    httpRequest.Timeout = 60000;
                    // A null or empty body sends Content-Length 0 without opening the request
                    // stream.
                    if (json != null && json.Length > 0)
                    {
                        httpRequest.ContentLength = json.Length;
                        using (Stream requestStream = httpRequest.GetRequestStream())
                        {
                            requestStream.Write(json, 0, json.Length);
                        }
                    }
                    else
                    {
                        httpRequest.ContentLength = 0;
                    }

                    // A non-success status makes GetResponse throw a WebException, so error
                    // responses end in the catch and return null, not the server's error text.
                    using (WebResponse webResponse = httpRequest.GetResponse())
                    using (Stream webStream = webResponse.GetResponseStream())
                    using (StreamReader responseReader = new StreamReader(webStream))
                    if ( responseReader != null)
                    {
                        return HttpUtility.HtmlDecode(responseReader.ReadToEnd().Trim());
                    }                  

                }
                catch(Exception ex)
                {
                    LogUtilities.LogWarn(typeof(WebUtilities), string.Format("Failed to access: {0}", uri), ex);
                }
                return null;
            }          
        }
    }
}

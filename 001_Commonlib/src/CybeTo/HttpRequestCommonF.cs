/*
 * Sends HTTP GET and POST requests through HttpWebRequest and returns the response body as UTF-8
 * text. GetPageContent and both POST overloads swallow errors and return whatever text they have,
 * usually empty, while HttpRequestByGet lets exceptions reach the caller. POST bodies are JSON
 * sent with a Content-Length in bytes, and the overload taking a Hashtable adds its entries as
 * headers first. UpdateCheckHelper sends its update checks through the POST overloads.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace CybeTo
{
    public class HttpRequestCommonF
    {
        /// <summary>
        /// 通过WEB的方式Get调用第三方接口，获取返回的信息
        /// </summary>
        /// <param name="url">调用接口URL</param>
        /// <param name="cookieCon">cookies信息</param>
        /// <param name="timeOut">请求超时的时间</param>
        /// <param name="credentials">用户安全认证信息</param>
        /// <param name="language">请求语言类型</param>
        /// <returns>返回的第三方信息</returns>
        public static string GetPageContent(string url, CookieContainer cookieCon, int timeOut, CredentialCache credentials, string language)
        {
            StringBuilder sb = new StringBuilder("");
            HttpWebResponse response = null;
            // Every exception, including timeouts and non-success status codes, is swallowed. The
            // caller gets the text read so far, often empty.
            try
            {
                Uri uri = new Uri(url);
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
                httpWebRequest.CookieContainer = cookieCon;
                // Headers.Add takes the single-string "Name: value" form here.
                httpWebRequest.Headers.Add("Accept-Language: " + language);
                httpWebRequest.AllowAutoRedirect = true;
                // Timeout is in milliseconds.
                httpWebRequest.Timeout = timeOut;
                if (credentials != null)
                {
                    httpWebRequest.PreAuthenticate = true;
                    httpWebRequest.Credentials = credentials;
                }

                response = (HttpWebResponse)httpWebRequest.GetResponse();
                Stream streamReceive = response.GetResponseStream();
                StreamReader streamReader = new StreamReader(streamReceive, Encoding.UTF8);
                char[] chreaderBuffer = new char[256];
                // Reads 256-character chunks until Read returns 0.
                int count = streamReader.Read(chreaderBuffer, 0, 256);

                while (count > 0)
                {
                    sb.Append(chreaderBuffer, 0, count);
                    count = streamReader.Read(chreaderBuffer, 0, 256);
                }
            }
            catch
            {
            }
            finally
            {
                // The response is closed in finally, which also runs after a swallowed exception,
                // and its stream is released with it.
                if (response != null)
                {
                    response.Close();
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// 通过HttpRequest的get调用第三方接口，获取返回的信息
        /// </summary>
        /// <param name="strUrl">调用接口URL</param>
        /// <returns>返回的第三方信息</returns>
        public static string HttpRequestByGet(String strUrl)
        {
            // No error handling: a failed connection or a non-success status throws WebException
            // to the caller. The body is trimmed of surrounding whitespace.
            HttpWebRequest Request = (HttpWebRequest)WebRequest.Create(strUrl);
            Request.Method = "get";
            Request.ContentType = "application/Text/xml";
            using (HttpWebResponse Response = (HttpWebResponse)Request.GetResponse())
            {
                using (StreamReader sr = new StreamReader(Response.GetResponseStream(), Encoding.UTF8))
                {
                    return sr.ReadToEnd().Trim();
                }
            }
        }

        /// <summary>
        /// 通过HttpRequest的post调用第三方接口，获取返回的信息
        /// </summary>
        /// <param name="strUrl">调用接口URL</param>
        /// <param name="strParameter">调用接口参数</param>
        /// <returns>返回的第三方信息</returns>
        public static string HttpRequestByPost(String strUrl, String strParameter)
        {
            HttpWebRequest Request = (HttpWebRequest)WebRequest.Create(strUrl);
            Request.Method = "post";
            Request.ContentType = "application/json; charset=utf-8";
            byte[] bytes = Encoding.UTF8.GetBytes(strParameter);
            // ContentLength must equal the UTF-8 byte count written below, which exceeds the
            // character count for non-ASCII text.
            Request.ContentLength = bytes.Length;

            // Any exception, including a non-success status, yields an empty string, the same
            // value as an empty reply.
            try
            {
                using (Stream reqstream = Request.GetRequestStream())
                {
                    reqstream.Write(bytes, 0, bytes.Length);
                }

                string result = "";
                using (HttpWebResponse Response = (HttpWebResponse)Request.GetResponse())
                {
                    using (StreamReader sr = new StreamReader(Response.GetResponseStream(), Encoding.UTF8))
                    {
                        result = sr.ReadToEnd().Trim();
                    }
                }

                return result;
            }
            catch (Exception)
            { return ""; }
        }

        /// <summary>
        /// 通过HttpRequest的post调用第三方接口，获取返回的信息
        /// </summary>
        /// <param name="strUrl">调用接口URL</param>
        /// <param name="strParameter">调用接口参数</param>
        /// <param name="headers">请求头部</param>
        /// <returns>返回的第三方信息</returns>
        public static string HttpRequestByPost(String strUrl, String strParameter,Hashtable headers)
        {
            HttpWebRequest Request = (HttpWebRequest)WebRequest.Create(strUrl);
            Request.Method = "post";
            Request.ContentType = "application/json; charset=utf-8";
            byte[] bytes = Encoding.UTF8.GetBytes(strParameter);
            Request.ContentLength = bytes.Length;

            
            // Header errors are caught in their own block. A bad entry stops the adding of further
            // headers, but the request is still sent.
            try
            {
                //增加头部
                if(headers != null)
                {
                    foreach (string key in headers.Keys)
                    {
                        // Each entry is added as "key: value". Keys must be strings and values
                        // non-null, and a header that HttpWebRequest does not allow through
                        // Headers throws.
                        Request.Headers.Add(string.Format("{0}: {1}", key, headers[key].ToString()));
                    }
                }
            }
            catch
            { }
            try
            {
                using (Stream reqstream = Request.GetRequestStream())
                {
                    reqstream.Write(bytes, 0, bytes.Length);
                }

                string result = "";
                using (HttpWebResponse Response = (HttpWebResponse)Request.GetResponse())
                {
                    using (StreamReader sr = new StreamReader(Response.GetResponseStream(), Encoding.UTF8))
                    {
                        result = sr.ReadToEnd().Trim();
                    }
                }

                return result;
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}

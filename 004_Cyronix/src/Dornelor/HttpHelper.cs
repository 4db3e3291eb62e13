/*
 * Static helpers for ASP.NET request handling and outbound HTTP calls. Some methods read or write
 * the current request and response through HttpContext.Current. Others call remote URLs with
 * HttpWebRequest or WebClient and return text, bytes, link lists or a Result. The two text
 * readers, GetResponseFromURL and GetResponseFromURLWithSmall, retry up to five times on
 * WebException and rethrow on the fifth, so callers such as GetLinkFromURL only see a failure
 * after those attempts. Query strings go through GetQueryString, which hands each key and value to
 * MyUrlDeCode to choose UTF-8 or GB2312 when no encoding is given. The download writers clear the
 * response, send attachment headers plus a ContentDisposition cookie holding the file name, then
 * flush and close it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Configuration;
using System.Net;
using System.Reflection;
using System.Data;
using Newtonsoft.Json;

namespace Dornelor
{
    public static class HttpHelper
    {
        /// <summary>
        /// 获取系统URL
        /// </summary>
        /// <returns></returns>
        public static string GetHostUrl()
        {
            // The scheme comes only from the X-Forwarded-Proto header, so a request that reaches
            // the site directly over HTTPS without that header is reported as http.
            string scheme = GetHttpPrefix();
            if ("https".Equals(scheme))
            {
                return scheme + "://" + HttpContext.Current.Request.Url.Host;
            }
            return scheme + "://" + HttpContext.Current.Request.Url.Host + ":" + HttpContext.Current.Request.Url.Port;
        }


        /// <summary>
        /// 获取http前缀
        /// </summary>
        /// <returns></returns>
        public static string GetHttpPrefix()
        {
            // Only the exact lowercase header value "https" counts; a missing header or "HTTPS"
            // both yield "http".
            return "https".Equals(HttpContext.Current.Request.Headers["X-Forwarded-Proto"]) ? "https" : "http";
        }

        /// <summary>
        /// 返回要跳到前面的页面
        /// </summary>
        /// <param name="defaultUrl">默认页面</param>
        public static void PageRedirect(string defaultUrl)
        {
            // lastPageUrl is read through Request's combined indexer, so it may come from the
            // query string, form, cookies or server variables; when it is absent the default URL
            // is used.
            string redirectUrl = HttpContext.Current.Request["lastPageUrl"] == null ? defaultUrl : HttpContext.Current.Request["lastPageUrl"];
            //加上异常处理，当本地的redirectUrl
            try
            {
                // Passing false keeps the response from being ended here, so the rest of the page
                // keeps running after the redirect is set.
                HttpContext.Current.Response.Redirect(redirectUrl, false);
            }
            catch
            {
                // The fallback uses the one-argument overload, which ends the response after
                // setting the redirect.
                HttpContext.Current.Response.Redirect(defaultUrl);
            }

        }


        /// <summary>
        /// 输出警告信息
        /// </summary>
        /// <param name="title"></param>
        /// <param name="content"></param>
        public static void ResponseWrite(string title, string content)
        {
            // The title, a fixed label and the content are joined inside one red span; nothing
            // ends the response, so later output follows the span.
            HttpContext.Current.Response.Write("<span style='color:red'>" + title + "详细信息：" + content + "</span>");
        }

        /// <summary>
        /// 输出JSON
        /// </summary>
        /// <param name="json"></param>
        public static void ResponseJsonWrite(string json)
        {
            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.Write(json);
            // Response.End stops the request right after the JSON is written, so code after a call
            // to this method in the same request does not run.
            HttpContext.Current.Response.End();
        }

        /// <summary>
        /// 输出页面内容
        /// </summary>
        /// <param name="context"></param>
        /// <param name="pageName"></param>
        public static void ResponseWrite(HttpContext context, string pageName)
        {
            context.Response.ContentType = "text/html";

            // The page name is resolved against the application root, e.g. "views/a.html" maps to
            // the physical file behind ~/views/a.html; a missing file makes ReadAllText throw.
            string fullPath = context.Server.MapPath("~/" + pageName);
            string html = System.IO.File.ReadAllText(fullPath);
            // The file text is written as it is, and the response is not ended, so more output can
            // follow.
            context.Response.Write(html);
        }

        /// <summary>
        /// 替换String参数里的值，如果没有传入参数自动加到后面。 /// </summary>
        /// <param name="url">URL</param>
        /// <param name="param">要替换的URL参数名</param>
        /// <param name="value">赋予URL参数名的值</param>
        /// <returns></returns>
        public static string BuildUrl(string url, string param, string value)
        {
            // Trace for "a.aspx?page=2&x=1", param "page", value "3": every "page=..." match is
            // removed, case-insensitively, giving "a.aspx?&x=1"; a '?' exists, so "&page=3" is
            // appended, and the "?&" cleanup yields "a.aspx?x=1&page=3".
            Regex re = new Regex(string.Format("{0}=[^&]*", param), RegexOptions.IgnoreCase);
            // Removing a pair from the middle leaves "&&"; this pattern collapses any run of two
            // or more '&' into one.
            Regex re2 = new Regex("[&]{2,}", RegexOptions.IgnoreCase);
            string ret = re.Replace(url, "");
            if (ret.IndexOf("?") == -1)
                ret += string.Format("?{0}={1}", param, value);
            else
                ret += string.Format("&{0}={1}", param, value);
            ret = re2.Replace(ret, "&");
            // Removing the first pair leaves "?&" behind the path, which is turned back into a
            // plain "?".
            ret = ret.Replace("?&", "?");
            return ret;
        }

        /// <summary>
        /// 移除url中的某个参数
        /// </summary>
        /// <param name="url"></param>
        /// <param name="param"></param>
        public static string BuildUrl(string url, string param)
        {
            // IndexOf finds the first place the name occurs anywhere in the string; a match at
            // index 0 is treated as absent, because the character before the name is used as its
            // separator.
            if (url.IndexOf(param) > 0)
            {
                // Trace for "a.aspx?page=2&id=5" with "page": the name is at 7 and the next '&' at
                // 13, so first is "a.aspx" and last is "&id=5"; the char before the name is '?',
                // so the result is "a.aspx?id=5".
                if (url.IndexOf("&", (url.IndexOf(param) + param.Length)) > 0)
                {
                    string first = url.Substring(0, url.IndexOf(param) - 1);
                    string last = url.Substring(url.IndexOf("&", (url.IndexOf(param) + param.Length)));
                    url = url[url.IndexOf(param) - 1] == '?' ? first + "?" + last.Substring(1) : first + last; //去掉首个参数时保留“?”
                }
                else
                {
                    // With no later '&', the URL is cut just before the separator in front of the
                    // name, e.g. "a.aspx?id=5&page=2" becomes "a.aspx?id=5".
                    url = url.Substring(0, url.IndexOf(param) - 1);
                }
                return url;
            }
            else
            {
                return url;
            }
        }

        /// <summary>
        /// 获取url上的某个参数值
        /// </summary>
        /// <param name="url_query"></param>
        /// <param name="param_name"></param>
        /// <returns></returns>
        public static string GetParamValue(string url_query, string param_name)
        {
            // Null or empty input returns an empty string, while a parameter that is not present
            // returns null from the collection.
            if (string.IsNullOrEmpty(url_query)) return string.Empty;
            int index_of = url_query.IndexOf("?");
            if (index_of >= 0)
            {
                // Keeps the '?' and everything after it, which GetQueryString then strips; input
                // without a '?' is parsed whole as a query.
                url_query = url_query.Substring(index_of, url_query.Length - index_of);
            }
            NameValueCollection nv = GetQueryString(url_query);
            return nv[param_name];
        }

        /// <summary>
        /// 获取URL上的某个参数值
        /// </summary>
        /// <param name="queryString"></param>
        /// <returns></returns>
        public static NameValueCollection GetQueryString(string queryString)
        {
            // A null encoding makes MyUrlDeCode pick UTF-8 or GB2312 separately for each key and
            // each value.
            return GetQueryString(queryString, null, true);
        }

        /// <summary>
        /// 解析查询字符串
        /// </summary>
        /// <param name="queryString"></param>
        /// <param name="encoding"></param>
        /// <param name="isEncoded"></param>
        /// <returns></returns>
        public static NameValueCollection GetQueryString(string queryString, Encoding encoding, bool isEncoded)
        {
            // Every '?' is removed, not only a leading one, including any inside values.
            queryString = queryString.Replace("?", "");
            // Keys compare ignoring case, and a repeated key keeps the value from its last
            // occurrence, because the indexer setter replaces the earlier value.
            NameValueCollection result = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
            if (!string.IsNullOrEmpty(queryString))
            {
                int count = queryString.Length;
                for (int i = 0; i < count; i++)
                {
                    // Trace for "a=1&b=2&c": the first pass stops on the '&' at 3, giving a="1";
                    // the next starts at 4 and gives b="2"; the last runs to the end and gives key
                    // "c".
                    int startIndex = i;
                    int index = -1;
                    while (i < count)
                    {
                        char item = queryString[i];
                        if (item == '=')
                        {
                            // Only the first '=' splits key from value, so "a=b=c" yields key "a"
                            // and value "b=c".
                            if (index < 0)
                            {
                                index = i;
                            }
                        }
                        else if (item == '&')
                        {
                            // The inner loop stops with i on the separator; the for loop's i++
                            // then starts the next pair just after it.
                            break;
                        }
                        i++;
                    }
                    string key = null;
                    string value = null;
                    if (index >= 0)
                    {
                        key = queryString.Substring(startIndex, index - startIndex);
                        // Value length is the distance from the '=' to the separator or end, minus
                        // one, e.g. '=' at 1 and '&' at 3 gives one character.
                        value = queryString.Substring(index + 1, (i - index) - 1);
                    }
                    else
                    {
                        // A pair without '=' uses its whole text as the key, with a null value,
                        // like "c" in the trace above.
                        key = queryString.Substring(startIndex, i - startIndex);
                    }
                    if (isEncoded)
                    {
                        // Key and value are decoded separately, so when no encoding is given each
                        // may end up with a different one.
                        result[MyUrlDeCode(key, encoding)] = MyUrlDeCode(value, encoding);
                    }
                    else
                    {
                        result[key] = value;
                    }
                    if ((i == (count - 1)) && (queryString[i] == '&'))
                    {
                        result[key] = string.Empty;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// URL解码
        /// </summary>
        /// <param name="str"></param>
        /// <param name="encoding"></param>
        /// <returns></returns>
        public static string MyUrlDeCode(string str, Encoding encoding)
        {
            // With no encoding given, the text is decoded as UTF-8 and re-encoded; if that round
            // trip reproduces the input, UTF-8 is chosen, otherwise GB2312. "%E4%B8%AD" survives
            // the round trip, while bytes that are not valid UTF-8 decode to replacement
            // characters and come back different. A null string skips the detection.
            if (encoding == null && str != null)
            {
                Encoding utf8 = Encoding.UTF8;
                //首先用utf-8进行解码                     
                string code = HttpUtility.UrlDecode(str.ToUpper(), utf8);
                //将已经解码的字符再次进行编码
                string encode = HttpUtility.UrlEncode(code, utf8).ToUpper();
                // Both sides are upper-cased, so differences in hex case such as %e4 versus %E4 do
                // not affect the comparison.
                if (str.ToUpper() == encode)
                    encoding = Encoding.UTF8;
                else
                    encoding = Encoding.GetEncoding("gb2312");
            }
            // The original string, not the upper-cased copy, is what gets decoded with the chosen
            // encoding.
            return HttpUtility.UrlDecode(str, encoding);
        }

        /// <summary>
        /// 检查webservice是否可用
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static bool CheckActiveWebService(string url, string userName, string password)
        {
            try
            {
                // 用这个webservice的页面，都可以用这种方式取得wsdl描述。
                string addr = url + "?wsdl";
                HttpWebRequest webrequest = (HttpWebRequest)HttpWebRequest.Create(addr);
                webrequest.UseDefaultCredentials = true;
                webrequest.Credentials = new NetworkCredential(userName, password);
                webrequest.Method = "GET";
                // 设置连接超时时间
                webrequest.Timeout = 5000;
                // GetResponse throws WebException on a timeout, a connection failure or an error
                // status such as 404, and each of these ends in false through the catch.
                using (HttpWebResponse response = (HttpWebResponse)webrequest.GetResponse())
                {
                    // Success needs status 200 and a content type that begins with lowercase
                    // "text/xml", compared case-sensitively.
                    if (response.StatusCode == System.Net.HttpStatusCode.OK && response.ContentType.StartsWith("text/xml", StringComparison.Ordinal))
                    {
                        return true;
                    }
                    return false;
                }
            }
            catch (WebException ex)
            {
                // Only WebException is caught; a malformed URL, for example, makes Create throw
                // UriFormatException to the caller.
                Trace.Write(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 检查网页是否可用
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static bool TestUrl(string url)
        {
            // Declared outside the try so the catch can abort a request that was already created.
            HttpWebRequest webrequest = null;
            try
            {
                webrequest = (HttpWebRequest)HttpWebRequest.Create(url);
                webrequest.Method = "GET";
                // 设置连接超时时间
                webrequest.Timeout = 5000;
                HttpWebResponse response = (HttpWebResponse)webrequest.GetResponse();
                webrequest.Abort();
                // Unlike the overload with credentials, this one also requires a content type
                // starting with "text", so a 200 image response returns false.
                if (response.StatusCode == System.Net.HttpStatusCode.OK && response.ContentType.StartsWith("text", StringComparison.Ordinal))
                {
                    return true;
                }
                return false;
            }
            catch (WebException ex)
            {
                if (webrequest != null)
                {
                    webrequest.Abort();
                }
                Trace.Write(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 测试URL是否可用
        /// </summary>
        /// <param name="url"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static bool TestUrl(string url, string userName, string password)
        {
            HttpWebRequest webrequest = null;
            HttpWebResponse webResponse = null;
            try
            {
                webrequest = (HttpWebRequest)HttpWebRequest.Create(url);
                webrequest.Method = "GET";
                // 设置连接超时时间
                webrequest.Timeout = 5000;
                // Credentials are attached only when a user name is given; the password is passed
                // along as it is.
                if (!string.IsNullOrEmpty(userName))
                {
                    webrequest.Credentials = new NetworkCredential(userName, password);
                }
                webResponse = (HttpWebResponse)webrequest.GetResponse();
                // Any 200 counts, whatever the content type; both the success and failure paths
                // close the response and abort the request before returning.
                if (webResponse.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    if (webResponse != null)
                    {
                        webResponse.Close();
                    }
                    if (webrequest != null)
                    {
                        webrequest.Abort();
                    }
                    return true;
                }
                if (webResponse != null)
                {
                    webResponse.Close();
                }
                if (webrequest != null)
                {
                    webrequest.Abort();
                }
                return false;
            }
            catch (WebException ex)
            {
                if (webResponse != null)
                {
                    webResponse.Close();
                }
                if (webrequest != null)
                {
                    webrequest.Abort();
                }
                Trace.Write(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 获取页面中的A链接
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static List<Link> GetLinkFromURL(string url)
        {
            List<Link> list = new List<Link>();
            try
            {
                // GetResponseFromURL already retries five times and rethrows the last
                // WebException, so null here means every attempt failed; other exceptions, such as
                // from a malformed URL, pass through to the caller.
                string responseStream = GetResponseFromURL(url);
                list = GetLinks(responseStream);
                return list;
            }
            catch (WebException)
            {
                return null;
            }
        }

        /// <summary>
        /// 全抓取
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string GetResponseFromURLWithSmall(string url)
        {
            // Counts failed attempts; the fifth WebException is rethrown, so at most five
            // downloads are tried.
            int maxcount = 0;
            string str = string.Empty;
            System.Net.WebClient webclient = new System.Net.WebClient();
            // Default credentials send the identity the process runs under to servers that ask for
            // authentication.
            webclient.Credentials = CredentialCache.DefaultCredentials;
            while (maxcount < 5)
            {
                try
                {
                    byte[] mybyte = webclient.DownloadData(url);
                    str = System.Text.Encoding.UTF8.GetString(mybyte);
                    // The bytes are first read as UTF-8 only to find a charset; the regex takes
                    // the first <meta ... charset=NAME, so charset="gbk" gives "gbk".
                    string encod = System.Text.RegularExpressions.Regex.Match(str, "<meta.*?charset=\"?([a-z0-9-]+)\\b", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Groups[1].Value;
                    // A charset without "utf" in its name re-decodes the same bytes with that
                    // encoding; no meta charset, or a UTF one, keeps the UTF-8 text.
                    if (encod != "" && encod.ToLower().IndexOf("utf") == -1)
                    {
                        try
                        {
                            // An unknown charset name makes GetEncoding throw ArgumentException;
                            // it is rethrown and, not being a WebException, leaves the loop with
                            // no retry.
                            str = System.Text.Encoding.GetEncoding(encod).GetString(mybyte);
                            webclient.Dispose();
                            return str;
                        }
                        catch (Exception tEx)
                        {
                            throw tEx;
                        }
                    }
                    else
                    {
                        return str;
                    }
                }
                catch (WebException webEx)
                {
                    maxcount = maxcount + 1;
                    if (maxcount == 5)
                    {
                        throw webEx;
                    }
                }
            }
            return str;
        }

        public static string GetResponseFromURL(string url)
        {
            // Passes no user name, so the full overload attaches no credentials.
            return GetResponseFromURL(url, null, null);
        }

        /// <summary>
        /// 取远程url内容
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string GetResponseFromURL(string url, string userName, string password)
        {
            // Attempt counter: each failure closes what that attempt opened, and the fifth
            // WebException is rethrown.
            int maxcount = 0;
            HttpWebRequest callreq = null;
            HttpWebResponse callrep = null;
            Stream dataStream = null;
            StreamReader sr = null;
            string retString = string.Empty;
            while (maxcount < 5)
            {
                try
                {
                    callreq = (HttpWebRequest)HttpWebRequest.Create(url);
                    // A null proxy sends the request straight to the host instead of through the
                    // system default proxy.
                    callreq.Proxy = null;
                    // Each attempt uses its own connection instead of a pooled persistent one.
                    callreq.KeepAlive = false;
                    callreq.Method = "GET";
                    callreq.Accept = "text/html,application/json";
                    callreq.ContentType = "application/json; charset=UTF-8";
                    if (!string.IsNullOrEmpty(userName))
                    {
                        callreq.Credentials = new NetworkCredential(userName, password);
                    }
                    //只支持GZIP压缩
                    callreq.AutomaticDecompression = DecompressionMethods.GZip;
                    // GetResponse throws WebException for timeouts and error status codes, and
                    // that is what triggers a retry.
                    callrep = (HttpWebResponse)callreq.GetResponse();
                    dataStream = callrep.GetResponseStream();
                    // The body is always read as UTF-8, whatever charset the server declares.
                    sr = new StreamReader(dataStream, Encoding.UTF8);
                    retString = sr.ReadToEnd();
                    sr.Close();
                    dataStream.Close();
                    if (callrep != null)
                    {
                        callrep.Close();
                    }
                    if (callreq != null)
                    {
                        callreq.Abort();
                    }
                    return retString;
                }
                catch (WebException webEx)
                {
                    maxcount = maxcount + 1;
                    // The objects from the failed attempt are closed before the next attempt
                    // replaces them.
                    if (sr != null)
                    {
                        sr.Close();
                    }
                    if (dataStream != null)
                    {
                        dataStream.Close();
                    }
                    if (callrep != null)
                    {
                        callrep.Close();
                    }
                    if (callreq != null)
                    {
                        callreq.Abort();
                    }
                    if (maxcount == 5)
                    {
                        throw webEx;
                    }
                }
            }
            return retString;
        }

        /// <summary>
        /// 从流读取
        /// </summary>
        /// <returns></returns>
        public static string GetReqStringFromStream()
        {
            Stream s = HttpContext.Current.Request.InputStream;
            //从httpRequest流中获取数据   
            int length = Convert.ToInt32(s.Length);//捕获长度   
            byte[] buffer = new byte[length];//捕获文档流   
            s.Read(buffer, 0, length);//开始捕获数据   
            // Decoded as UTF-8, regardless of the charset the request declares.
            return System.Text.Encoding.UTF8.GetString(buffer);
        }

        /// <summary>
        /// 远程获取图片
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static byte[] GetResponseBufferFromURL(string url)
        {
            System.Net.WebRequest req = System.Net.WebRequest.Create(url);
            System.Net.WebResponse resp = req.GetResponse();
            System.IO.Stream stream = resp.GetResponseStream();
            // The body is copied in reads of at most 1024 bytes into a MemoryStream, since its
            // length need not be known up front; a 2,500-byte image could arrive as 1024, 1024 and
            // 452 bytes.
            byte[] buffer = new byte[1024];
            int n = 0;
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                ms.Write(buffer, 0, n);
            }
            // The buffered bytes are then copied into an array of exactly the received length,
            // read from position zero.
            byte[] bytes = new byte[ms.Length];
            ms.Seek(0, System.IO.SeekOrigin.Begin);
            ms.Read(bytes, 0, bytes.Length);
            stream.Close();
            resp.Close();
            try
            {
                // The request is aborted after the response is closed; any exception from Abort is
                // ignored, so the bytes are still returned.
                req.Abort();
            }
            catch
            {

            }


            return bytes;

        }


        /// <summary>
        /// 获取页面上的链接
        /// </summary>
        /// <param name="html"></param>
        /// <returns></returns>
        public static List<Link> GetLinks(string html)
        {
            // Lazy groups match each <a ... href="..." ...>text</a> element; only double-quoted
            // href values are captured, and the text group keeps any inner markup.
            const string pattern = @"<a[\s\S]*?href=""([\s\S]*?)""[\s\S]*?>([\s\S]*?)</a>";
            Regex r = new Regex(pattern, RegexOptions.Compiled);
            Match m = r.Match(html);
            List<Link> list = new List<Link>();
            while (m.Success)
            {
                Link link = new Link();
                // Entities in href are unescaped, so "a.aspx?x=1&amp;y=2" becomes
                // "a.aspx?x=1&y=2", while the link text is kept raw.
                string url = ConvertHtmlToString(m.Groups[1].Value);
                string text = m.Groups[2].Value;
                link.Url = url;
                link.Text = text;
                // The next match is fetched before the add; links are kept in page order.
                m = m.NextMatch();
                list.Add(link);
            }
            return list;
        }

        /// <summary>
        /// 提交json数据到URL
        /// </summary>
        /// <param name="url"></param>
        /// <param name="json"></param>
        public static string PostToURL(string url, string json)
        {
            // Passes no cookie container and empty credentials, so the full overload sets neither.
            return PostToURL(url, json, null, string.Empty, string.Empty);
        }

        /// <summary>
        /// 将数据POST到URL
        /// </summary>
        /// <param name="url"></param>
        /// <param name="json"></param>
        public static string PostToURL(string url, string json, CookieContainer cookieContainer)
        {
            // Passing the same container to later calls sends back cookies the server set in
            // earlier responses.
            return PostToURL(url, json, cookieContainer, string.Empty, string.Empty);
        }

        /// <summary>
        /// 将数据POST到URL
        /// </summary>
        /// <param name="url"></param>
        /// <param name="json"></param>
        public static string PostToURL(string url, string json, CookieContainer cookieContainer,string userName, string password)
        {
            HttpWebRequest webRequest = null;
            WebResponse wr = null;
            try
            {
                string result=string.Empty;
                Uri ht = new Uri(url);
                webRequest = (HttpWebRequest)WebRequest.Create(ht);
                if (cookieContainer != null)
                {
                    webRequest.CookieContainer = cookieContainer;
                }
                webRequest.ContentType = "application/json;charset=UTF-8";
                webRequest.Method = "POST";
                // Both limits are 180000 ms, three minutes: one for getting the response, one for
                // reading and writing the streams.
                webRequest.Timeout = 180000;//服务器超时时间
                webRequest.ReadWriteTimeout = 180000;//上传数据超时时间
                if (!string.IsNullOrEmpty(userName))
                {
                    webRequest.Credentials = new NetworkCredential(userName, password);
                }
                using (var str = webRequest.GetRequestStream())
                {
                    // The JSON is sent as UTF-8 bytes, matching the declared charset.
                    byte[] buffer = Encoding.UTF8.GetBytes(json);
                    str.Write(buffer, 0, buffer.Length);
                    str.Close();
                }
                // Error status codes arrive as a WebException from GetResponse and go to the catch
                // below.
                wr =  webRequest.GetResponse();
                using (StreamReader sr = new StreamReader(wr.GetResponseStream(), Encoding.GetEncoding("UTF-8")))
                {
                    result = sr.ReadToEnd();
                    sr.Close();
                }
                if (webRequest != null)
                {
                    webRequest.Abort();
                }
                if (wr != null)
                {
                    wr.Close();
                }
                return result;
            }
            catch (Exception ex)
            {
                // Any exception is rethrown after the request is aborted and the response closed,
                // so callers see the original exception type.
                if (webRequest != null)
                {
                    webRequest.Abort();
                }
                if (wr != null)
                {
                    wr.Close();
                }
                throw ex;
            }
        }

        /// <summary>
        /// Html字符串转换
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static string ConvertHtmlToString(string content)
        {
            // Null yields an empty string rather than null.
            if (content == null)
            {
                return "";
            }
            // Only these exact entity spellings are replaced, in this order; numeric forms must
            // carry their leading zeros, so "&#039;" becomes an apostrophe while "&#39;" is left
            // alone.
            content = content.Replace("&amp;", "&");
            content = content.Replace("&lt;", "<");
            content = content.Replace("&gt;", ">");
            content = content.Replace("&quot;", "\"");
            // The "\r&#10;" form is handled first so its carriage return is consumed; both forms
            // become an ideographic space followed by a newline.
            content = content.Replace("\r&#10;", "　\n");
            content = content.Replace("&#10;", "　\n");
            content = content.Replace("&#032;", " ");
            content = content.Replace("&#039;", "'");
            content = content.Replace("&#033;", "!");
            return content;
        }

        /// <summary>
        /// 文件上传
        /// </summary>
        /// <param name="url">上传URL</param>
        /// <param name="filePath">上传文件全路径</param>
        /// <returns></returns>
        public static Result PostFileToURL(string url, string filePath)
        {
            Result result = new Result();
            // The boundary is the current tick count in hexadecimal; the same string opens the
            // part header and closes the body.
            string boundary = DateTime.Now.Ticks.ToString("x");
            HttpWebRequest webReq = (HttpWebRequest)WebRequest.Create(new Uri(url));
            webReq.Method = "POST";
            // With buffering off, ContentLength has to be known before the request stream is
            // opened, which is why the total size is worked out first.
            webReq.AllowWriteStreamBuffering = false;     //设置不缓冲数据  
            webReq.Timeout = 300000;        //发送超时间300秒  
            webReq.ContentType = "multipart/form-data; boundary=" + boundary;      //内容类型  
            //以文件流格式发送文件信息  
            FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            BinaryReader reader = new BinaryReader(fileStream);
            string formdataTemplate = "--" + boundary + "\r\n" +
                                          "Content-Disposition: form-data; name=\"{0}\";" +
                                          "filename=\"{1}\"\r\nContent-Type:application/octet-stream\r\n\r\n";
            // The form field is always named "file" and carries the file's name without its
            // directory.
            string head = string.Format(formdataTemplate, "file", Path.GetFileName(filePath));
            byte[] headerbytes = Encoding.UTF8.GetBytes(head);
            byte[] endbounds = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
            // A 10,000-byte file with a 130-byte header and a 23-byte trailer (15 boundary
            // characters plus 8) gives a ContentLength of 10153.
            long length = fileStream.Length + headerbytes.Length + endbounds.Length;
            webReq.ContentLength = length;
            try
            {
                int BufferLength = 1024 * 4; //每次上传4KB  
                byte[] buffer = new byte[BufferLength];
                //已上传字节数  
                long offset = 0;
                // The first chunk is read before the request stream opens; then the header, the
                // file chunks and the closing boundary are written in that order.
                int byteRead = reader.Read(buffer, 0, BufferLength);
                Stream postStream = webReq.GetRequestStream();
                postStream.Write(headerbytes, 0, headerbytes.Length);
                while (byteRead > 0)
                {
                    postStream.Write(buffer, 0, byteRead);
                    offset += byteRead;
                    byteRead = reader.Read(buffer, 0, BufferLength);    //继续往下读取  
                }
                postStream.Write(endbounds, 0, endbounds.Length);
                postStream.Close();

                //发送请求并获取相应回应数据  
                using (HttpWebResponse response = (HttpWebResponse)webReq.GetResponse())
                {
                    Stream webStream = response.GetResponseStream();
                    // The reply is decoded as GBK, then parsed into the Result that is returned.
                    StreamReader sr = new StreamReader(webStream, Encoding.GetEncoding("GBK"));
                    string returnValue = sr.ReadToEnd();
                    response.Close();
                    sr.Close();
                    result = Result.toObj(returnValue);
                    // A non-empty ErrorString from the server forces Success to false, whatever
                    // the parsed value was.
                    if (!string.IsNullOrEmpty(result.ErrorString))
                    {
                        result.Success = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Network, timeout and parse failures land here; ErrorString receives the full
                // exception text, stack trace included.
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            finally
            {
                // The file stream and its reader are closed on every path once the try has been
                // entered.
                fileStream.Close();
                reader.Close();
                
            }
            return result;
        }

        /// <summary>
        /// 文件下载
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
       public static Result DownLoadFile(string fileName, string filePath)
        {
            Result result = new Result();
            try
            {
                // FileInfo.Length throws FileNotFoundException for a missing path, and the catch
                // turns that into a failed Result.
                FileInfo file = new FileInfo(filePath);

                // Clearing the buffered output and headers first keeps earlier page content out of
                // the downloaded file.
                HttpContext.Current.Response.Clear();
                HttpContext.Current.Response.ClearContent();
                HttpContext.Current.Response.ClearHeaders();
                // The name goes into the header as given, and the same name is also sent in the
                // ContentDisposition cookie below.
                HttpContext.Current.Response.AddHeader("Content-Disposition", "attachment;filename=" + fileName);
                HttpContext.Current.Response.AddHeader("Content-Length", file.Length.ToString());
                HttpContext.Current.Response.ContentType = "application/octet-stream";
                HttpContext.Current.Response.ContentEncoding = Encoding.UTF8;
                HttpContext.Current.Response.Charset = "utf-8";
                HttpCookie cookie = new HttpCookie("ContentDisposition");
                cookie.Value = fileName;
                HttpContext.Current.Response.Cookies.Add(cookie);
             
                using (FileStream fileStream = File.OpenRead(file.FullName))
                {
                    byte[] buffer = new byte[1024*4];
                    int length;
                    while ((length = fileStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // BinaryWrite sends the whole array, so each read is copied into an array
                        // of its exact length; otherwise a final partial read would also send
                        // stale bytes left from the previous chunk.
                        byte[] actual = new byte[length];
                        Array.Copy(buffer, actual, length);
                        HttpContext.Current.Response.BinaryWrite(actual);
                    }
                }
                // Flush sends the buffered output and Close ends the connection, so nothing more
                // reaches the client for this request.
                HttpContext.Current.Response.Flush();
                HttpContext.Current.Response.Close();
                return result;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
                return result;
            }
        }


       /// <summary>
       /// 下载打印
       /// </summary>
       /// <param name="ms"></param>
       /// <param name="Response"></param>
       /// <param name="fileName"></param>
       /// <param name="ContentType"></param>
       public static void StreamToWebClient(Stream ms, HttpResponse Response, string fileName, string ContentType)
       {
           Response.Clear();
           Response.ContentType = ContentType;
           Response.ContentEncoding = Encoding.UTF8;
           Response.Charset = "utf-8";
           Response.AddHeader("Content-Length", ms.Length.ToString());
           //生成文件供客户端下载，如果不是要生成文件（xls、doc...）,注释该句代码  
           Response.AddHeader("Content-Disposition", "attachment;filename=" + fileName);
           Response.Cookies.Add(new HttpCookie("ContentDisposition", fileName)); //宿主程序从此 cookie 取文件名，与 DownLoadFile 相同
           // Reading starts at the stream's current position in a single call, so a stream that
           // was just written to must be rewound first; the stream is closed here and should not
           // be used by the caller afterwards.
           byte[] bytes = new byte[ms.Length];
           ms.Read(bytes, 0, (int)ms.Length);
           Response.BinaryWrite(bytes);
           ms.Close();
           Response.Flush();
           Response.Close();
       }

       /// <summary>
       /// Sends the same headers and cookie as the stream overload, but writes the given array
       /// directly.
       /// </summary>
       public static void StreamToWebClient(byte[] bytes, HttpResponse Response, string fileName, string ContentType)
       {
           Response.Clear();
           Response.ContentType = ContentType;
           Response.ContentEncoding = Encoding.UTF8;
           Response.Charset = "utf-8";
           Response.AddHeader("Content-Length", bytes.Length.ToString());
           //生成文件供客户端下载，如果不是要生成文件（xls、doc...）,注释该句代码  
           Response.AddHeader("Content-Disposition", "attachment;filename=" + fileName);
           Response.Cookies.Add(new HttpCookie("ContentDisposition", fileName)); //宿主程序从此 cookie 取文件名，与 DownLoadFile 相同

           Response.BinaryWrite(bytes);
           Response.Flush();
           Response.Close();
       }

        /// <summary>
        /// 将请求参数转换为对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="context"></param>
        /// <returns></returns>
        public static T TOOBJ<T>(this HttpContext context)
        {
            // Each property is matched by name to a value from Request's combined indexer, which
            // looks in the query string, form, cookies and server variables.
            PropertyInfo[] pArray = ReflectHelper.GetPropertyInfoArray<T>();
            // T needs a public parameterless constructor, or CreateInstance throws.
            T obj = Activator.CreateInstance<T>();
            foreach (PropertyInfo p in pArray)
            {
                // Types are matched on the text of their full name, so a long? property, named
                // System.Nullable`1[System.Int64], also takes the Int64 branch.
                string t = p.PropertyType.ToString();
                string k = p.Name;
                object request_value = context.Request[k];
                // A missing or empty value sets string properties to "" and passes null for every
                // other type.
                if (request_value == null || string.IsNullOrEmpty(request_value.ToString()))
                {
                    if (t.IndexOf("System.String") > -1)
                    {
                        p.SetValue(obj, string.Empty, null);
                    }
                    else
                    {
                        p.SetValue(obj, null, null);
                    }
                    continue;
                }
                if (t.IndexOf("System.Int64") > -1)
                {
                    // Non-numeric text makes Convert throw FormatException, which reaches the
                    // caller.
                    p.SetValue(obj, Convert.ToInt64(request_value.ToString()), null);
                }
                else
                {
                    if (t.IndexOf("System.Boolean") > -1)
                    {
                        // Only the exact lowercase text "true" gives true; "True", "1" or "on" all
                        // give false.
                        request_value = request_value.ToString().Equals("true");
                        p.SetValue(obj, request_value, null);
                    }
                    else if (t.Equals("System.Nullable`1[System.Double]"))
                    {
                        if ("".Equals(request_value.ToString()))
                        {
                            request_value = null;
                        }
                        else
                        {
                            request_value = Convert.ToDouble(request_value.ToString());
                        }
                        p.SetValue(obj, request_value, null);
                    }
                    else if (t.Equals("System.Nullable`1[System.Decimal]"))
                    {
                        if ("".Equals(request_value.ToString()))
                        {
                            request_value = null;
                        }
                        else
                        {
                            request_value = Convert.ToDecimal(request_value.ToString());
                        }
                        p.SetValue(obj, request_value, null);
                    }
                    else if (t.IndexOf("System.Decimal") > -1)
                    {
                        // The exact nullable checks run before this substring test, which would
                        // also match System.Nullable`1[System.Decimal].
                        p.SetValue(obj, Convert.ToDecimal(request_value.ToString()), null);
                    }
                    else if (t.IndexOf("System.Int32") > -1)
                    {
                        // Covers int and int? alike, through the same substring match.
                        p.SetValue(obj, Convert.ToInt32(request_value.ToString()), null);
                    }
                    else if (t.IndexOf("System.DateTime") > -1)
                    {
                        // Parsed with the current culture, which decides the order of day and
                        // month.
                        p.SetValue(obj, Convert.ToDateTime(request_value.ToString()), null);
                    }
                    else
                    {
                        // Other types receive the raw request value; string properties get the
                        // text exactly as sent.
                        p.SetValue(obj, request_value, null);
                    }
                }
            }
            // Query "Age=30&Active=True&Name=" on a type with int Age, bool Active and string Name
            // gives Age 30, Active false and Name "".
            return obj;
        }
    }
}

/*
 * Runs ASP.NET pages without a web server: HostObject builds a MyWorkerRequest from a file path,
 * query, cookie, content type and body, passes it to HttpRuntime, then hands back the status line,
 * headers, body text and raw bytes through ref parameters. MyWorkerRequest supplies the request
 * values to the runtime through its overrides and records what the runtime sends in its own
 * fields. Its getters are therefore only meaningful after HttpRuntime.ProcessRequest has returned.
 * LogHelper separately appends messages to a daily log file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.IO;

namespace webhosting
{

    /// <summary>
    /// Serializable so the header list built by MyWorkerRequest can be returned by value from
    /// HostObject.ProcessRequest across an application-domain boundary.
    /// </summary>
    [Serializable]
    public class KeyValue
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }

    public class LogHelper
    {
        private static string _logPath = string.Empty;
        public static string LogPath
        {
            get
            {
                // An empty string means "not set": the getter replaces it with the logs folder
                // under the application base directory, so assigning string.Empty restores that
                // default on the next read.
                if (_logPath == string.Empty)
                {
                    _logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs");
                }
                return _logPath;
            }
            set { _logPath = value; }
        }

        /// <summary>
        /// Appends msg as one line to a file named from the current date as yyyyMMdd plus
        /// "-error.Log", creating the file if needed; returns its full path, or an empty string if
        /// any step throws.
        /// </summary>
        public static string WriteLog(string msg)
        {
            try
            {
                if (!System.IO.Directory.Exists(LogPath))
                {
                    // A failed directory creation is swallowed here; opening the file below then
                    // throws, and the outer catch returns an empty string.
                    try
                    {
                        System.IO.Directory.CreateDirectory(LogPath);
                    }
                    catch { }
                }
                    string strLogName = DateTime.Now.ToString("yyyyMMdd") + "-error.Log";
                    FileInfo fl = new FileInfo(Path.Combine(LogPath, strLogName));
                    StreamWriter sw = null;
                    if (!fl.Exists)
                    {
                        sw = fl.CreateText();
                    }
                    else
                    {
                        sw = fl.AppendText();
                    }
                    sw.WriteLine(msg);
                    sw.Close();
                    return fl.FullName;
            }
            catch
            {
                return string.Empty;
            }
        }

    }

    /// <summary>
    /// The base writer is TextWriter.Null, so nothing is written out; status, headers and body are
    /// kept in fields for HostObject to read afterwards.
    /// </summary>
    public class MyWorkerRequest : SimpleWorkerRequest
    {
        private readonly string _page;
        private readonly string _cookie;
        private string _contentType; 
        private readonly byte[] _requestData;
        private string _statusCode;
        private bool _closed; //已调用 Response.Close()：Mono 下页面在其后还会继续输出
        /// <summary>
        /// Grows by one lazy Concat per output chunk and is only turned into an array by the two
        /// response getters.
        /// </summary>
        private IEnumerable<byte> _responseBytes = new byte[0];
        private List<KeyValue> _responseHeaders = new List<KeyValue>();
        public MyWorkerRequest(string page, string query, string cookie, string contentType, byte[] requestData)
            : base(page, query, TextWriter.Null)
        {
            _page = page;
            _cookie = cookie;
            _contentType = contentType;
            _requestData = requestData;
        }
        public override string GetFilePath()
        {
            // For example, page "biz\dic\x.html" gives "/biz/dic/x.html".
            return "/" + _page.Replace('\\', '/');
        }
        public override string GetPathInfo()
        {
            return "";
        }
        /// <summary>
        /// requestData must not be null; an empty array selects GET.
        /// </summary>
        public override string GetHttpVerbName()
        {
            return _requestData.Length > 0 ? "POST" : "GET"; //MyServer 只在 POST 时读取请求体
        }
        /// <summary>
        /// With page "biz\dic\x.html" and query "id=1" this returns "/biz/dic/x.html?id=1".
        /// </summary>
        public override string GetRawUrl()
        {
            return GetFilePath() + (string.IsNullOrEmpty(GetQueryString()) ? "" : "?" + GetQueryString()); //基类返回 "/biz//dic/x.html"
        }
        public override void SendStatus(int statusCode, string statusDescription)
        {
            // Stored as, for example, "200 OK"; it stays null if the runtime never sends a status.
            _statusCode = statusCode + " " + statusDescription;
            base.SendStatus(statusCode, statusDescription);
        }

        //index为27且值中含有ContentDisposition时，把头名改为Content-Disposition，并取出"="之后、";"之前的部分作为值。
        public override void SendKnownResponseHeader(int index, string value)
        {
            string knownResponseHeaderName = HttpWorkerRequest.GetKnownResponseHeaderName(index);
            // For example, "ContentDisposition=attachment;path=/" splits on '=' into
            // "ContentDisposition" and "attachment;path", then on ';' to "attachment".
            if ((index == HttpWorkerRequest.HeaderSetCookie) && (value != null) && (value.Contains("ContentDisposition")))
            {
                knownResponseHeaderName = "Content-Disposition";
                string [] splitstr= value.Split('=');
                if (splitstr.Length > 1)
                    value = splitstr[1].Split(';')[0];
            }
            if (index != HttpWorkerRequest.HeaderContentLength) //由 MyServer.Send 按实际发送的内容（gzip）写长度
                _responseHeaders.Add(new KeyValue { Key = knownResponseHeaderName, Value = value });
            base.SendKnownResponseHeader(index, value);
        }

        /// <summary>
        /// Once set, SendResponseFromMemory discards further output, so the captured body ends
        /// where the page closed the response.
        /// </summary>
        public override void CloseConnection() { _closed = true; }

        public override void SendResponseFromMemory(byte[] data, int length)
        {
            if (_closed) return;
            // ToArray copies the first length bytes now, so later changes to data cannot alter
            // what the lazy Concat yields when it is finally read.
            _responseBytes = _responseBytes.Concat(data.Take(length).ToArray());
            
            
            base.SendResponseFromMemory(data, length);
        }

        public override string GetKnownRequestHeader(int index)
        {
            if (index == HttpWorkerRequest.HeaderContentLength) return _requestData.Length.ToString(); //MyServer 读到的请求体长度（没有它 Mono 不读请求体）
            if (index == HttpWorkerRequest.HeaderCookie) return _cookie;
            if (index == HttpWorkerRequest.HeaderContentType) return _contentType;
            return base.GetKnownRequestHeader(index);
        }
        public string GetResponseBody()
        {
            // Always decodes as UTF-8, whatever the Content-Type says; GetResponseBytes gives the
            // raw bytes for binary output.
            return Encoding.UTF8.GetString(_responseBytes.ToArray());
        }

        public byte[] GetResponseBytes()
        {
            return _responseBytes.ToArray();
        }

        /// <summary>
        /// The whole body is passed at once from the constructor's array, so the runtime reads it
        /// through GetPreloadedEntityBody.
        /// </summary>
        public override bool IsEntireEntityBodyIsPreloaded()
        {
            return true;
        }

        public override byte[] GetPreloadedEntityBody()
        {
            return _requestData;
        }

        public List<KeyValue> GetResponseHeaders()
        {
            return _responseHeaders;
        }


        public string GetStatusCode()
        {
            return _statusCode;
        }
    }


    [Serializable]
    public class HostObject : MarshalByRefObject
    {
        /// <summary>
        /// Returning null gives this remoting object an unlimited lease, so a proxy to it does not
        /// expire between requests.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
        public void ProcessRequest(string fileName, string query, string cookie, string contentType, byte[] requestData, ref string statusCode, ref string output, ref List<KeyValue> responseHeaderList, ref byte[] responseBytes)
        {
            var worker = new MyWorkerRequest(fileName, query, cookie, contentType, requestData);
            var context = new HttpContext(worker);
            HttpContext.Current = context;


            HttpRuntime.ProcessRequest(worker);
            // These are read only after the runtime has finished with the worker; statusCode is
            // null if no status was sent.
            statusCode = worker.GetStatusCode();
            responseHeaderList = worker.GetResponseHeaders();
            output = worker.GetResponseBody();
            responseBytes = worker.GetResponseBytes();
        }
    }
}

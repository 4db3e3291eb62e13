/*
 * Serves a web application from a local folder over a raw TCP listener. The constructor stores the
 * settings and starts two threads: one prints a progress line and the other runs Init. Init binds
 * the first free port from 8001 upward, creates the ASP.NET host and preloads the files under
 * images into _fileCache. It then prepares the data and backup folders and the database, prints
 * the access URLs, opens the browser and accepts connections, each on its own thread.
 * ProcessRequest parses the raw request bytes, sends extensionless, aspx, ashx and missing html
 * paths to the hosted HostObject, serves other files from the cache or disk, and Send writes the
 * reply. _isInitComplete is the only flag shared between the progress thread and Init.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Configuration;
using System.Web;
using System.Collections.Specialized;
using System.Net;
using System.Threading;
using webhosting;

namespace BusinessPRO.Server
{
    /// <summary>
    /// Each instance owns one listener and one application host, and both are set only by Init, so
    /// requests are served only after Init's setup has run.
    /// </summary>
    public class MyServer
    {
        /// <summary>
        /// Created in Init through ApplicationHost, before the accept loop starts, so request
        /// threads can always call it.
        /// </summary>
        HostObject _hostObject;
        TcpListener _tcpListener;
        string _virtualDir;
        string _physicalDir;

        string _appCode;
        string _appver;

        /// <summary>
        /// Nothing in the shown code sets this to false, so the accept loop runs until the process
        /// ends.
        /// </summary>
        bool _isRunning = true;
        /// <summary>
        /// Keyed by full physical path. Init fills it for the images folder and ProcessRequest
        /// looks it up with realPath, so a request hits the cache only when realPath equals that
        /// exact string.
        /// </summary>
        Dictionary<String, FileContent> _fileCache = new Dictionary<string, FileContent>();
        Object _cacheLock = new Object();

        /// <summary>
        /// Init sets this on every way out of setup (no port, success, or exception), so the
        /// progress thread always stops.
        /// </summary>
        bool _isInitComplete = false;
        /// <summary>
        /// Read by Program's login command and empty until Init reaches the URL step.
        /// </summary>
        public string LocalUrl = string.Empty;

        #region 常用信息
        /// <summary>
        /// MIME类型列表
        /// </summary>
        private Dictionary<string, string> MIMEType = new Dictionary<string, string>
        {
            {"htm","text/html"},
            {"html","text/html"},
            {"aspx","text/html"},
            {"php","text/html"},
            {"xml","text/xml"},
            {"json","application/json"},
            {"ashx","application/json"},
            {"txt","text/plain"},
            {"js","application/x-javascript"},
            {"css","text/css"},
            {"bmp","image/bmp"},
            {"ico","image/ico"},
            {"png","image/png"},
            {"gif","image/gif"},
            {"jpg","image/jpeg"},
            {"jpeg","image/jpeg"},
            {"webp","image/webp"},
            {"zip","application/zip"},
            {"*","*/*"}
        };
        #endregion

        /// <summary>
        /// 初始化TCP服务，并开启新线程初始化
        /// </summary>
        /// <param name="appCode">应用Code</param>
        /// <param name="virtualDir">虚拟目录</param>
        /// <param name="physicalDir">物理目录，应用应该放在：安装目录\business</param>
        public MyServer(string appCode, string virtualDir, string physicalDir)
        {
            // This block catches only failures in creating or starting the threads; exceptions
            // inside Init happen on its own thread and are handled there.
            try
            {
                _appCode = appCode;
                _virtualDir = virtualDir;
                _physicalDir = physicalDir;
                // Optional setting; Init prints the version only when it is non-empty.
                _appver = ConfigurationManager.AppSettings["appver"];

                WriteLine("欢迎使用", true, false);

                // Progress thread rewrites one console line each second with one to three dots:
                // number 0 gives '.', 1 gives '..', 2 gives '...', and 3 resets to '.'. It stops
                // once Init sets _isInitComplete.
                new Thread(() =>
                {
                    int number = 0;
                    string point = string.Empty;
                    while (!_isInitComplete)
                    {
                        if (number % 3 == 0)
                        {
                            point = string.Empty;
                        }

                        // A second check after the sleep narrows the window in which the dots
                        // could overwrite Init's first output.
                        if (_isInitComplete) return;

                        point += ".";
                        ClearCurrentLine();
                        Console.Write("初始化中" + point);

                        number++;
                        Thread.Sleep(1000);
                    }
                }).Start();

                // Init runs off the constructor's thread, so the constructor returns at once and
                // Program can read commands while setup is still running.
                Thread thread = new Thread(new ThreadStart(Init));
                thread.Start();

            }
            catch (Exception ex)
            {
                WriteLine("线程启动失败!" + ex.ToString(), true, false);
            }
        }

        /// <summary>
        /// Runs for the whole server lifetime on its own thread: setup first, then the blocking
        /// accept loop, which is reached only if setup did not return early.
        /// </summary>
        private void Init()
        {
            int port = 0;

            //端口从8001-8999
            for (int i = 8001; i < 8999; ++i)
            {
                // Tries ports 8001 to 8998 (the upper bound is exclusive) and keeps the first one
                // whose Start succeeds. A port already in use makes Start throw, and the loop
                // moves on.
                try
                {
                    _tcpListener = new TcpListener(IPAddress.Any, i);
                    _tcpListener.Start();
                    port = i;
                    break;
                }
                catch
                {
                    continue;
                }
            }

            // port stays 0 only when every attempt failed. The flag is set first so the progress
            // thread stops before the message prints.
            if (port == 0)
            {
                _isInitComplete = true;
                WriteLine("未找到可用端口", true, false);
                return;
            }

            try
            {
                // Creates the ASP.NET application domain that maps _virtualDir to _physicalDir;
                // every aspx and ashx request is forwarded to this object.
                _hostObject = (HostObject)System.Web.Hosting.ApplicationHost.CreateApplicationHost(typeof(HostObject), _virtualDir, _physicalDir);

                //初始化缓存图片,缓存静态资源需要一次，避免频繁读取时才缓存导致个别资源无法加载的情况
                DirectoryInfo dir = new DirectoryInfo(Path.Combine(_physicalDir, "images"));
                // GetFiles does not recurse, so only files directly inside images are cached. A
                // missing images folder throws, which sends setup into the outer catch and fails
                // initialisation.
                FileInfo[] image_arry = dir.GetFiles();
                foreach (FileInfo fi in image_arry)
                {
                    FileContent fileContent = new FileContent();
                    fileContent.ContentBytes = ReadStaticFile(fi.FullName);
                    // The key is fi.FullName, which must match the realPath built in
                    // ProcessRequest for a cache hit.
                    _fileCache[fi.FullName] = fileContent;
                }

                _isInitComplete = true;

                ClearCurrentLine();

                // The folders sit at the root of the drive holding the executable. For example,
                // with a base directory on C: and appCode demo, dataDir is C:\demo_data and the
                // database is C:\demo_data\demo.db.
                string driver = Path.GetPathRoot(AppDomain.CurrentDomain.BaseDirectory).TrimEnd(Path.DirectorySeparatorChar);
                string dataDir = driver + Path.DirectorySeparatorChar + _appCode + "_data";
                string bakDir = driver + Path.DirectorySeparatorChar + _appCode + "_bak";
                string dbFileName = _appCode + ".db";
                string dirAffix = Path.Combine(_physicalDir, "Affix", "files");

                Console.WriteLine("数据存储路径 " + Path.Combine(dataDir, dbFileName));
                Console.WriteLine("数据备份路径 " + Path.Combine(bakDir, dbFileName));

                // Both folders are created before any copy, because File.Copy fails when the
                // target folder does not exist.
                if (!Directory.Exists(bakDir)) Directory.CreateDirectory(bakDir);
                if (!Directory.Exists(dataDir)) Directory.CreateDirectory(dataDir);

                #region 数据文件处理
                //新建数据库
                try
                {
                    string dbfile = Path.Combine(dataDir, dbFileName);
                    // The template is copied only when no database exists yet, so an existing
                    // database is left in place.
                    if (!File.Exists(dbfile))
                    {
                        File.Copy(Path.Combine(_physicalDir, "bin", "template.db"), dbfile, false);
                        Console.WriteLine("新建初始数据文件成功");
                    }
                }
                catch (Exception ex)
                {
                    WriteLine("新建初始数据文件失败\r\n" + ex.ToString(), true, true);
                    // Returning here ends Init before the accept loop, so no requests are served.
                    return;
                }

                //备份数据 备份数据库
                try
                {
                    // Each start overwrites the single backup copy with the current database. A
                    // failure is logged, and startup continues.
                    File.Copy(Path.Combine(dataDir, dbFileName), Path.Combine(bakDir, dbFileName), true);
                    Console.WriteLine("数据备份成功");
                }
                catch (Exception ex)
                {
                    WriteLine("数据备份失败\r\n" + ex.ToString(), true, true);
                }
                #endregion

                Console.WriteLine("初始化完成");

                // Built from localhost and the bound port; Program's login command reuses this
                // value.
                LocalUrl = "http://" + "localhost" + ":" + port + "/login.html";
                Console.WriteLine("本机访问地址 " + LocalUrl);

                string strHostName = Dns.GetHostName();
                IPHostEntry ipEntry;
                // If the host name cannot be resolved, an empty address list skips the LAN URLs
                // instead of failing setup.
                try { ipEntry = Dns.GetHostEntry(strHostName); } catch { ipEntry = new IPHostEntry { AddressList = new IPAddress[0] }; }
                for (int i = 0; i < ipEntry.AddressList.Length; i++)
                {
                    if (ipEntry.AddressList[i].AddressFamily == AddressFamily.InterNetwork)
                    {
                        string ip = ipEntry.AddressList[i].ToString();
                        if (!("127.0.0.1".Equals(ip)))
                        {
                            string lanUrl= "http://" + ip + ":" + port + "/login.html";
                            Console.WriteLine("内网访问地址 " + lanUrl);
                        }
                    }
                }

                if (!string.IsNullOrEmpty(_appver))
                {
                    Console.WriteLine("软件版本 " + _appver);
                }

                Console.WriteLine(">>login    输入login并回车可以打开系统登录页面");
                Console.WriteLine(">>clear    输入clear并回车可以清除当前屏幕显示");
                Console.WriteLine(">>about    输入about并回车可以输出关于信息");

                Console.ResetColor();

                // Countdown prints 3, 2 and 1, one second apart, before launching the browser.
                int number = 3;
                string point = string.Empty;
                while (number > 0)
                {
                    if (number % 3 == 0)
                    {
                        point = string.Empty;
                    }
                    point += ".";
                    ClearCurrentLine();
                    Console.Write(number + "秒后为你打开系统...");
                    number--;
                    Thread.Sleep(1000);
                }

                ClearCurrentLine();
                try
                {
                    // Process.Start with a URL opens the default browser through the shell. On
                    // failure a hint is printed and the server keeps running.
                    Process.Start(LocalUrl);
                }
                catch
                {
                    Console.WriteLine("自动打开系统失败！请复制链接到浏览器手动打开~~");
                }
                Console.Write(">>");
            }
            catch (Exception ex)
            {
                // Any setup exception ends Init here, so the accept loop is never entered.
                _isInitComplete = true;

                ClearCurrentLine();
                WriteLine("初始化失败!\r\n" + ex.ToString(), true, true);
                return;
            }

            // Blocks on AcceptTcpClient and gives each connection its own thread. An accept error
            // is printed and the loop tries again.
            while (_isRunning)
            {
                try
                {
                    TcpClient tcpClient = _tcpListener.AcceptTcpClient();
                    Thread thread = new Thread(() =>
                    {
                        try
                        {
                            ProcessRequest(tcpClient);
                        }
                        catch (Exception ex)
                        {
                            // Closing here covers exceptions that escape ProcessRequest; on the
                            // normal path the client is closed right after Send.
                            tcpClient.Close();
                            WriteLine("请求处理失败!\r\n" + ex.ToString(), false, true);
                        }
                    });
                    thread.Start();
                }
                catch (Exception ex)
                {
                    WriteLine("服务处理失败!\r\n" + ex.ToString(), true, false);
                }
            }
        }

        #region 清空控制台
        /// <summary>
        /// Blanks the cursor's row by writing a full window width of spaces, then returns to column
        /// 0 of the same row so the next Write replaces the progress or countdown text.
        /// </summary>
        public static void ClearCurrentLine()
        {
            int currentLineCursor = Console.CursorTop;
            Console.SetCursorPosition(0, Console.CursorTop);
            Console.Write(new string(' ', Console.WindowWidth));
            Console.SetCursorPosition(0, currentLineCursor);
        }
        #endregion

        /// <summary>
        /// Handles one request per connection. It reads a first chunk, parses the request line and
        /// headers from it, and reads more only for multipart bodies or incomplete POST bodies. It
        /// then picks a handler by extension and sends a single response marked Connection close.
        /// </summary>
        private void ProcessRequest(TcpClient tcpClient)
        {
            NetworkStream stream = tcpClient.GetStream();

            string method = "GET";

            // A 1 MB scratch buffer reused for every read, while ms accumulates all bytes received
            // so far.
            byte[] bytes = new byte[1024 * 1024 * 1];
            byte[] postBytes = null;
            byte[] requestBodyData = new byte[0];

            var ms = new MemoryStream();

            var i = stream.Read(bytes, 0, bytes.Length);
            ms.Write(bytes, 0, i);
            // Decodes the whole buffer, not just the i bytes read, so the unused tail is zeros,
            // which the TrimEnd removes. The string may still contain body bytes from the first
            // read.
            string requestHeader = Encoding.UTF8.GetString(bytes);//请求头
            requestHeader = requestHeader.TrimEnd('\0'); //请求头后面有\0  

            // An empty read, where the client sent nothing, produces no response.
            if (string.IsNullOrEmpty(requestHeader))
            {
            }
            else//有请求头数据
            {
                // Takes the first four characters as the method. Only a case-insensitive POST is
                // normalised; other verbs stay as four characters, such as 'GET ', and only the
                // POST comparisons below use the value.
                method = requestHeader.Length >= 4 ? requestHeader.Substring(0, 4) : requestHeader.Substring(0, requestHeader.Length);
                if (method.ToLower().Equals("post"))
                {
                    method = "POST";
                }

                var tmp = requestHeader.Split(new[] { "\r\n" }, StringSplitOptions.None);
                // The request line splits on spaces. For example, 'GET /a.html?v=2 HTTP/1.1' gives
                // target '/a.html?v=2' and version 'HTTP/1.1'.
                var requestLine = tmp[0];
                var urlArr = requestLine.Split(' ');
                var reqestcontype = tmp.FirstOrDefault(s => s.StartsWith("Content-Type")) ?? string.Empty;
                if (!string.IsNullOrEmpty(reqestcontype))
                {
                    // Headers are matched by exact prefix, and the text after the first colon is
                    // kept. For example, 'Content-Type: multipart/form-data; boundary=xyz' gives
                    // 'multipart/form-data; boundary=xyz'.
                    reqestcontype = reqestcontype.Split(':')[1].Trim();
                }

                var reqestcookie = tmp.FirstOrDefault(s => s.StartsWith("Cookie:")) ?? string.Empty; //各浏览器自己带回的cookie
                if (!string.IsNullOrEmpty(reqestcookie))
                {
                    // The Cookie value goes to the host unparsed.
                    reqestcookie = reqestcookie.Substring("Cookie:".Length).Trim();
                }

                string reqestcontlenstr = tmp.FirstOrDefault(s => s.StartsWith("Content-Length"));
                int contentlen = 0;
                if (!string.IsNullOrEmpty(reqestcontlenstr))
                {
                    // Convert.ToInt32 throws on a non-numeric value; the exception escapes to the
                    // per-connection catch in Init.
                    contentlen = Convert.ToInt32(reqestcontlenstr.Split(':')[1].Trim());
                }

                #region Post Multipart/form-data 请求数据读取,这种方式可以准确判断分块数据结束
                string multipartdata = string.Empty;
                if (reqestcontype.Contains("multipart/form-data"))
                {
                    // The boundary is the text after the first '='. With boundary=xyz the end
                    // marker is '--xyz--\r\n', and reading continues until it appears or Read
                    // returns 0.
                    string boundary = reqestcontype.Split('=')[1];
                    string bdstart = "--" + boundary + "\r\n";
                    string bdend = "--" + boundary + "--\r\n";

                    multipartdata = Encoding.UTF8.GetString(ms.ToArray());
                    // The whole accumulated buffer is decoded again after each read, so the marker
                    // is found even when it spans two reads.
                    while (!multipartdata.Contains(bdend))
                    {
                        i = stream.Read(bytes, 0, bytes.Length);
                        if (i == 0)
                        {
                            break;
                        }

                        ms.Write(bytes, 0, i);

                        multipartdata = Encoding.UTF8.GetString(ms.ToArray());
                        if (multipartdata.Contains(bdend))
                        {
                            break;
                        }
                    }
                }
                #endregion

                // A snapshot of everything read so far; the POST loop below refreshes it when more
                // body bytes arrive.
                postBytes = ms.ToArray();

                //请求路径
                var httpVersion = urlArr[urlArr.Length - 1];
                // The target's path part, before any '?', becomes the virtual path; the part after
                // '?' becomes queryString below.
                var rawUrl = urlArr[1];
                var requestVirtPath = rawUrl.Split('?')[0];

                //解码为支持中文,开发者工具中文是URLEncode过的
                var url = requestVirtPath.TrimStart('/').Replace('/', Path.DirectorySeparatorChar);
                //物理路径
                var realPath = _physicalDir.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + HttpUtility.UrlDecode(url);
                // The URL-decoded path is resolved to an absolute path and must start with the
                // site folder plus a separator. Otherwise realPath becomes empty, which misses the
                // cache and makes ReadStaticFile return no bytes.
                if (!Path.GetFullPath(realPath).StartsWith(Path.GetFullPath(_physicalDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar)) realPath = string.Empty; //解码后的 ../ 不得走出站点目录

                //查询字符串
                var queryString = rawUrl.Contains('?') ? rawUrl.Split('?')[1] : string.Empty;

                //文件后缀名
                var extName = url.LastIndexOf(".") > -1 ? url.Substring(url.LastIndexOf(".") + 1, url.Length - url.LastIndexOf(".") - 1) : string.Empty;

                #region 处理POST请求数据
                // Body bytes are needed only for POST; other methods send an empty requestBodyData
                // to the host.
                if ("POST".Equals(method))
                {
                    if (contentlen > 0)
                    {
                        // The body is everything after the first CRLF CRLF. Reading repeats until
                        // at least Content-Length body bytes are held or the client stops sending.
                        requestBodyData = GetRequestBodyData(postBytes);


                        while (requestBodyData.Length < contentlen)
                        {
                            i = stream.Read(bytes, 0, bytes.Length);
                            if (i == 0)
                            {
                                break;
                            }
                            ms.Write(bytes, 0, i);
                            postBytes = ms.ToArray();
                            requestBodyData = GetRequestBodyData(postBytes);
                        }

                        //处理webform的数据，转为queryString形式
                        var tmpdata = Encoding.UTF8.GetString(requestBodyData); //取完整的请求体：第一次读取可能只有一部分
                        if (string.IsNullOrEmpty(tmpdata))
                        {
                            tmpdata = Encoding.UTF8.GetString(requestBodyData);

                        }
                        // A body with no CRLF is treated as form-encoded and appended with '&'.
                        // For example, query 'id=1' and body 'a=2' give 'id=1&a=2'. Multi-line
                        // bodies such as multipart stay only in requestBodyData.
                        var tmpArr = tmpdata.Split(new[] { "\r\n" }, StringSplitOptions.None);
                        if (tmpArr != null && tmpArr.Length == 1)
                        {
                            if (!string.IsNullOrEmpty(tmpdata))
                            {
                                tmpdata = '&' + tmpdata;
                            }
                            queryString += tmpdata;
                        }
                    }
                }
                #endregion
                #region 路径数据处理
                var responseContent = new byte[0];

                var responseMime = string.Empty;
                // Paths without an extension always go to the host, except for appCode oktodo.
                if (string.IsNullOrEmpty(extName))
                {
                    // For oktodo, extensionless requests end here without a response.
                    if (_appCode.Equals("oktodo"))
                    {
                        return;
                    }
                    //默认路径,gzip压缩后偶尔加载文件不全需刷新
                    if ("POST".Equals(method))
                    {
                        // An extensionless POST goes to the host as ashx and is answered with
                        // application/json.
                        extName = "ashx"; //POST /api、/plugins/<Assembly>/<Class>：由 PathInterceptor 返回 JSON
                    }
                    else
                    {
                        // An extensionless GET becomes manageforapp.aspx with the path as appcode,
                        // so '/demo' gives queryString 'appcode=demo'. Any original query string
                        // is replaced.
                        queryString = "appcode="+ url;
                        url = "manageforapp.aspx";
                        extName = "aspx";
                    }
                }
                else
                {
                    if ("html".Equals(extName))
                    {
                        if (!File.Exists(realPath))
                        {
                            if (_appCode.Equals("oktodo"))
                            {
                                if (url.ToLower().Equals("todolist.html"))
                                {
                                    url = "planlist.html";
                                }
                                else if (url.ToLower().Equals("todoadd.html"))
                                {
                                    url = "planadd.html";
                                }
                                else if (url.ToLower().Equals("todoview.html"))
                                {
                                    url = "planview.html";
                                }
                                else if (url.ToLower().Equals("quadrant.html"))
                                {
                                    url = "planxiangxian.html";
                                }
                                else if (url.ToLower().Equals("calendar.html"))
                                {
                                    url = "plancld.html";
                                }
                            }

                            extName = "aspx"; //*.html：由 HtmlInterceptor（web.config）打开页面
                            //重新赋值物理路径
                            realPath = _physicalDir.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + HttpUtility.UrlDecode(url);
                        }
                    }
                }
                //无MIME类型则是其他格式资源，用text/plain类型响应
                if (!MIMEType.TryGetValue(extName, out responseMime))
                {
                    // Extensions missing from MIMEType, including an empty one, fall back to
                    // text/plain. The lookup is case-sensitive, so 'PNG' also gets text/plain.
                    responseMime = "text/plain";
                }
                #endregion

                #region 响应至浏览器
                var ischange = false;
                // Only the host call below changes the status; static files always return 200,
                // even when the file is missing.
                var returncode = "200 OK";
                var responseHeaderList = new List<KeyValue>();
                if ("aspx".Equals(extName) || "ashx".Equals(extName))
                {
                    //aspx'ashx采用模拟的Request和Response处理，并返回：失败、200、302
                    ischange = true;
                    string message = string.Empty;

                    // The host fills the status, headers and body through the ref parameters. The
                    // decoded request body is passed in as raw bytes.
                    _hostObject.ProcessRequest(url, queryString, reqestcookie, reqestcontype, requestBodyData, ref returncode, ref message, ref responseHeaderList, ref responseContent);

                    //Content-Type/octet-stream要单独处理
                    if (returncode.Contains("200"))
                    {
                        // A 200 response whose host headers carry an octet-stream Content-Type
                        // switches the MIME type, so Send writes download headers and skips
                        // compression.
                        if (responseHeaderList.Count(p => p.Key.Equals("Content-Type") && p.Value.Contains("application/octet-stream")) > 0)
                        {
                            responseMime = "application/octet-stream";
                        }
                    }
                }
                else
                {
                    NameValueCollection qscoll = HttpUtility.ParseQueryString(queryString);
                    var v = qscoll["v"];
                    if (string.IsNullOrEmpty(v))
                    {
                        v = "1";
                    }

                    FileContent fileContent = new FileContent();
                    // Preloaded images come from the cache; every other static file is read from
                    // disk on each request and is not added to the cache.
                    if (_fileCache.TryGetValue(realPath, out fileContent))
                    {
                        responseContent = fileContent.ContentBytes;
                    }
                    else
                    {
                        responseContent = ReadStaticFile(realPath);
                    }
                }
                #endregion

                try
                {
                    // Send writes Content-Length from the bytes it actually sends, which may be
                    // compressed, not from this length argument.
                    Send(stream, responseHeaderList, httpVersion, responseMime, responseContent.Length, returncode, responseContent, ischange);
                    tcpClient.Close();
                }
                catch (Exception ex)
                {
                    // Send failures are written only to the log file (isShow false), together with
                    // the full request text.
                    WriteLine("向浏览器发送响应报文失败\r\n请求报文:" + requestHeader + "\r\n失败详情:" + ex.ToString(), false, true);
                }
            }
        }

        /// <summary>
        /// 请求实体数据（POST请求）
        /// </summary>
        /// <param name="requestData"></param>
        /// <returns></returns>
        private byte[] GetRequestBodyData(byte[] requestData)
        {
            // The body starts 4 bytes after the first CRLF CRLF. If the separator is missing,
            // IndexOfBytes returns -1, index becomes 3, and the result is the data from its fourth
            // byte on.
            var splitByte = new byte[] { 0x0D, 0x0A, 0x0D, 0x0A };
            var index = IndexOfBytes(requestData, splitByte) + 4;
            return requestData.Skip(index).Take(requestData.Length - index).ToArray();
        }

        /// <summary>
        /// 读取文件
        /// </summary>
        /// <param name="realPath"></param>
        /// <returns></returns>
        private byte[] ReadStaticFile(string realPath)
        {
            // A missing file gives an empty array instead of an exception, which also covers the
            // empty realPath set by the path check.
            if (!File.Exists(realPath))
            {
                return new byte[0];
            }
            else
            {
                FileStream fileStream = new FileStream(realPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                BinaryReader br = new BinaryReader(fileStream);
                int i = 0;

                // The array is sized to the file length, so the whole file is held in memory.
                byte[] fileBytes = new byte[fileStream.Length];
                while ((i = br.Read(fileBytes, 0, fileBytes.Length)) != 0) ;

                br.Close(); fileStream.Close();

                return fileBytes;
            }
        }

        /// <summary>
        /// 发网络数据流给浏览器
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="responseHeaderList"></param>
        /// <param name="ver"></param>
        /// <param name="mime"></param>
        /// <param name="len"></param>
        /// <param name="statusCode"></param>
        /// <param name="contentBytes"></param>
        /// <param name="ischange"></param>
        public void Send(NetworkStream stream, List<KeyValue> responseHeaderList, string ver, string mime, int len, string statusCode, byte[] contentBytes, bool ischange)
        {
            // The headers are built as one string and sent UTF-8 encoded, followed by the body in
            // a second write.
            var resStr = string.Empty;
            // Any status containing 302 becomes a fixed redirect to /login.html, and only the
            // host's Set-Cookie headers are passed along.
            if (statusCode.Contains("302"))
            {
                //返回登录页
                resStr = "HTTP/1.1 302 Found\r\nLocation: /login.html\r\nConnection: close\r\nContent-Type: text/plain\r\nContent-Length: " + contentBytes.Length + "\r\n";
                resStr += string.Concat(responseHeaderList.Where(p => "Set-Cookie".Equals(p.Key)).Select(p => p.Key + ":" + p.Value + "\r\n")) + "\r\n"; //登出时作废的cookie也要带给浏览器
            }
            else
            {
                // Other statuses echo the client's HTTP version with the host's status text, e.g.
                // 'HTTP/1.1 200 OK'.
                resStr = resStr + ver + " " + statusCode + "\r\n";
                resStr += "Server:MyServer\r\nConnection:close\r\n";

                resStr = resStr + "Content-Type:" + mime + "\r\n";

                // For downloads, only Content-Disposition is taken from the host and rewritten as
                // an attachment using the host's value as the filename. Other host headers are
                // dropped and the body is sent uncompressed.
                if (mime.Equals("application/octet-stream"))
                {
                    KeyValue resKeyValue = responseHeaderList.FirstOrDefault(p => p.Key.Equals("Content-Disposition"));
                    if (resKeyValue != null)
                    {
                        resStr = resStr + "Content-Disposition:attachment;filename=\"" + resKeyValue.Value + "\"\r\n";
                    }
                }
                else
                {
                    //资源gzip压缩
                    if (mime.Equals("text/html") || mime.Equals("application/x-javascript") || mime.Equals("text/css"))
                    {
                        // The gzip header and the compression below use the same three MIME
                        // checks, so they always match. Compression does not depend on the
                        // client's Accept-Encoding.
                        resStr += "Content-Encoding:gzip\r\n";
                    }

                    resStr += "Accept-Rabges:bytes\r\n";

                    // Host headers follow the fixed ones; for static files the list is empty.
                    foreach (var response in responseHeaderList)
                    {
                        resStr +=  response.Key + ":" + response.Value + "\r\n";
                    }

                    //资源gzip压缩
                    if (mime.Equals("text/html") || mime.Equals("application/x-javascript") || mime.Equals("text/css"))
                    {
                        using (var ms = new MemoryStream())
                        {
                            // The GZipStream must be disposed before ms.ToArray, because disposal
                            // flushes the final block and the gzip trailer.
                            using (var gzip = new System.IO.Compression.GZipStream(ms, System.IO.Compression.CompressionMode.Compress))
                            {
                                gzip.Write(contentBytes, 0, contentBytes.Length);
                            }
                            contentBytes = ms.ToArray();
                        }
                    }

                    // html and json responses get no Cache-Control header; other types may be
                    // cached by the browser for an hour.
                    if (!mime.Contains("text/html") && !mime.Contains("application/json"))
                    {
                        resStr += "Cache-Control:public, max-age=3600\r\n";
                    }
                }

                // Content-Length is taken from the final bytes, so after gzip it is the compressed
                // size.
                resStr = resStr + "Content-Length:" + contentBytes.Length + "\r\n\r\n";
            }


            byte[] msgStr = Encoding.UTF8.GetBytes(resStr);
            stream.Write(msgStr, 0, msgStr.Length);
            stream.Write(contentBytes, 0, contentBytes.Length);
        }

        /// <summary>
        /// isShow prints the message to the console. isError appends a timestamped entry through
        /// LogHelper, and the log path is printed only when both flags are set.
        /// </summary>
        private void WriteLine(string message, bool isShow = true, bool isError = false)
        {
            if (isShow)
            {
                Console.WriteLine(message);
            }

            if (isError)
            {
                string logfile = LogHelper.WriteLog(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message);
                if (isShow)
                    Console.WriteLine("错误日志文件存放路径:" + logfile);
            }
        }

        /// <summary>
        /// A linear search that returns the first index where pattern matches, or -1. For example,
        /// in 'GET / HTTP/1.1\r\n\r\nab' the CRLF CRLF starts at 14, so the body starts at 18.
        /// </summary>
        private int IndexOfBytes(byte[] source, byte[] pattern)
        {
            for (int i = 0; i <= source.Length - pattern.Length; i++)
            {
                bool flag = true;
                for (int j = 0; j < pattern.Length; j++)
                {
                    if (source[i + j] != pattern[j])
                    {
                        flag = false;
                        break;
                    }
                }
                if (flag) return i;
            }
            return -1;
        }
    }

    /// <summary>
    /// One cache entry in _fileCache, holding a file's bytes.
    /// </summary>
    public class FileContent
    {
        public byte[] ContentBytes { get; set; }

        public string Ver { get; set; }
    }
}

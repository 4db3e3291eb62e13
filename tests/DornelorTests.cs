/*
 * Exercises the Dornelor helper library through xUnit: numeric conversion, JSON with a date
 * format, reflection over [DbKey] properties, request binding, DataTable merging, URL editing,
 * HTTP checks against a local HttpListener, Word and Excel round trips, and mail sent to a local
 * SMTP process. Each test builds its own inputs, and file-based tests use a uniquely named temp
 * path that is deleted in finally. FreePort and CanConnect are the shared helpers: one picks a
 * loopback port the OS reports unused, the other tells whether something accepts connections on a
 * port.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Validation;
using Dornelor;
using Xunit;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Tests
{
    public class DornelorTests
    {
        /// <summary>
        /// Minimal entity for the reflection tests: ID carries [DbKey], so it is the key the
        /// helpers are expected to find, and NAME is a plain property to copy.
        /// </summary>
        private class Row
        {
            public string NAME { get; set; }

            [DbKey]
            public long ID { get; set; }
        }

        /// <summary>
        /// Inherits ID with its [DbKey] and adds NAME_TEXT without one, so
        /// getDbKeyFields&lt;RowEx&gt; returning exactly one field shows that the inherited
        /// attribute is seen and plain properties are not.
        /// </summary>
        private class RowEx : Row
        {
            public string NAME_TEXT { get; set; }
        }

        /// <summary>
        /// Binding target for TOOBJ, with a single bool whose name matches the form key ACTIVE.
        /// </summary>
        private class Flags
        {
            public bool ACTIVE { get; set; }
        }

        [Fact]
        public void ToInt_GivesZeroForNullEmptyAndNonNumeric()
        {
            // ToInt is called both statically and as an extension; null, empty, non-numeric and
            // DBNull inputs are all expected to give 0.
            Assert.Equal(0, ConvertExt.ToInt(null));
            Assert.Equal(0, "".ToInt());
            Assert.Equal(0, "abc".ToInt());
            Assert.Equal(0, DBNull.Value.ToInt());
            // A numeric prefix is not enough: "12x" gives 0, not 12.
            Assert.Equal(0, ConvertHelper.stringToInt("12x"));
            // Surrounding spaces are tolerated: " 42 " gives 42.
            Assert.Equal(42, " 42 ".ToInt());
            Assert.Equal(7, ((long?)7).ToInt());
            Assert.Equal(0L, ConvertHelper.ConvertToLongWithOutNull(null));
        }

        [Fact]
        public void Json_UsesGivenDateFormat()
        {
            // One set DateTime and one null DateTime? so that both the formatting path and the
            // null path are checked.
            var o = new { Time = new DateTime(2024, 3, 5, 14, 7, 9), Empty = (DateTime?)null };
            // The pattern drives the output: the time is cut to hours and minutes because seconds
            // are not in it, and the null date is written as JSON null rather than as a formatted
            // value.
            Assert.Equal("{\"Time\":\"2024-03-05 14:07\",\"Empty\":null}", JsonHelper.SerializeObject(o, "yyyy-MM-dd HH:mm"));
            // Serializing a Result and reading it back with toObj must keep the non-ASCII error
            // text intact.
            Result r = Result.toObj(JsonHelper.SerializeObject(new Result { Success = true, ErrorString = "错" }));
            Assert.True(r.Success);
            Assert.Equal("错", r.ErrorString);
        }

        [Fact]
        public void Reflect_FindsDbKeyAndCopiesProperties()
        {
            // getFirstDbKeyField returns the property's reflection object, so its Name is
            // compared; a type with no [DbKey] gives null.
            Assert.Equal("ID", ReflectHelper.getFirstDbKeyField<Row>().Name);
            Assert.Single(ReflectHelper.getDbKeyFields<RowEx>());
            Assert.Null(ReflectHelper.getFirstDbKeyField<object>());
            // Convert copies same-named properties from the Row into a new RowEx; NAME_TEXT has no
            // source and is not checked.
            RowEx ex = ReflectHelper.Convert<Row, RowEx>(new Row { ID = 5, NAME = "a" });
            Assert.Equal(5, ex.ID);
            Assert.Equal("a", ex.NAME);
        }

        [Fact]
        public void TOOBJ_SetsBoolPropertyFromRequest()
        {
            // The request has an empty file name, a loopback URL and the query string ACTIVE=true;
            // TOOBJ must turn the string "true" into the bool property.
            HttpContext context = new HttpContext(new HttpRequest("", "http://127.0.0.1/", "ACTIVE=true"), new HttpResponse(new StringWriter()));
            Assert.True(context.TOOBJ<Flags>().ACTIVE);
        }

        [Fact]
        public void UniteDataTable_KeepsSameNamedColumnsOfBoth()
        {
            DataTable a = new DataTable();
            a.Columns.Add("NAME");
            a.Rows.Add("甲");
            // Clone copies only the schema, so b gets its own row.
            DataTable b = a.Clone();
            b.Rows.Add("乙");
            // Row 0 of the result holds both values, so same-named columns of both tables are kept
            // side by side rather than merged into one.
            Assert.Equal(new object[] { "甲", "乙" }, DataTableHelper.UniteDataTable(a, b, "report_ds").Rows[0].ItemArray);
        }

        [Fact]
        public void Url_KeepsQueryShapeAndDecodesLowercaseUtf8()
        {
            // Removing id from ?id=1&x=2 must leave ?x=2, with no stray & or empty id left behind.
            Assert.Equal("add.aspx?x=2", HttpHelper.BuildUrl("add.aspx?id=1&x=2", "id"));
            // The percent escapes use lowercase hex and must still be read as one UTF-8 character
            // after abc.
            Assert.Equal("abc中", HttpHelper.GetParamValue("add.aspx?name=abc%e4%b8%ad", "name"));
        }

        [Fact]
        public void Http_FailureIsThrownAndResponsesAreReleased()
        {
            // Nothing listens on a port that was just released, so the connection is refused and
            // must come out as a WebException.
            Assert.Throws<WebException>(() => HttpHelper.GetResponseFromURLWithSmall("http://127.0.0.1:" + FreePort() + "/"));
            int port = FreePort();
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                // The background thread answers every request with the same small XML body and
                // closes each response. The loop ends when GetContext throws after the listener is
                // disposed, and that exception is swallowed. IsBackground keeps the thread from
                // holding the process open.
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            HttpListenerResponse response = listener.GetContext().Response;
                            response.ContentType = "text/xml";
                            byte[] body = Encoding.UTF8.GetBytes("<definitions/>");
                            response.OutputStream.Write(body, 0, body.Length);
                            response.Close();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }) { IsBackground = true }.Start();
                // Four checks in a row is more than the two connections per host that
                // ServicePointManager allows by default on .NET Framework, so a later check would
                // stall if earlier responses were left open; the "check i" message names the
                // failing round.
                for (int i = 0; i < 4; i++)
                {
                    Assert.True(HttpHelper.CheckActiveWebService("http://127.0.0.1:" + port + "/ws.asmx", "u", "p"), "check " + i);
                }
            }
        }

        [Fact]
        public void Docx_WritesValidPartsEscapesTextAndCountsInChinese()
        {
            DocxHelper helper = new DocxHelper();
            // These cases cover where the Chinese form drops or inserts characters: 10 has no
            // leading one, 101 needs a zero marker before the units, and 1010 keeps one zero for
            // the missing hundreds.
            Assert.Equal(new[] { "一", "十", "十一", "二十", "一百零一", "一百一十", "一千零一十" }, new[] { 1, 10, 11, 20, 101, 110, 1010 }.Select(helper.NumberToChinese));
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".docx");
            try
            {
                // An empty document with only a body, closed before the helpers reopen the file by
                // its path.
                using (WordprocessingDocument doc = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
                {
                    doc.AddMainDocumentPart().Document = new W.Document(new W.Body());
                }
                // AddString and AddTable take a path rather than an open document, so the creating
                // using block has to be closed first.
                helper.AddString(path, "标题");
                helper.AddTable(path, new List<string[]> { new[] { "1", "2" } }, new[] { "甲", "乙" });
                using (WordprocessingDocument doc = WordprocessingDocument.Open(path, false))
                {
                    // Each error is projected to XPath plus description so that a failure names
                    // the invalid element; an empty result means the parts the helpers wrote pass
                    // schema validation.
                    Assert.Empty(new OpenXmlValidator().Validate(doc).Select(e => e.Path.XPath + " " + e.Description));
                }
                // Create overwrites the same path with a new document for the HTML case.
                using (WordprocessingDocument doc = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
                {
                    // Literal tags in the run text let escaping be checked, with one plain run and
                    // one bold run. Page size and margins are in twentieths of a point, here A4
                    // portrait.
                    doc.AddMainDocumentPart().Document = new W.Document(new W.Body(
                        new W.Paragraph(new W.Run(new W.Text("<b>甲</b>")), new W.Run(new W.RunProperties(new W.Bold()), new W.Text("<i>乙</i>"))),
                        new W.SectionProperties(new W.PageSize { Width = 11906U, Height = 16838U }, new W.PageMargin { Left = 1800U, Right = 1800U })));
                    doc.MainDocumentPart.AddNewPart<StyleDefinitionsPart>().Styles = new W.Styles();
                }
                // The tags must come out as entities, so run text is HTML-escaped and never
                // emitted as markup, in bold runs as well.
                string html = helper.ConvertDoc2Html(path);
                Assert.Contains("&lt;b&gt;甲&lt;/b&gt;", html);
                Assert.Contains("&lt;i&gt;乙&lt;/i&gt;", html);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Theory]
        [InlineData(".xlsx")]
        [InlineData(".xls")]
        public void Excel_RoundTripsDataTable(string ext)
        {
            // Runs once per extension, so both the xlsx and the xls writer are covered.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ext);
            DataTable dt = new DataTable();
            // The _FIELD_n suffixes are part of the column names that must come back unchanged.
            dt.Columns.Add("姓名_FIELD_1", typeof(string));
            dt.Columns.Add("年龄_FIELD_2", typeof(string));
            dt.Rows.Add("张三", "30");
            // An all-DBNull row sits between two data rows; reading back drops it, but keeps the
            // row whose one cell is an empty string.
            dt.Rows.Add(DBNull.Value, DBNull.Value);
            dt.Rows.Add("李四", "");
            try
            {
                // 4 matches the header line plus the three rows, so the null row is still written.
                // The sheet name contains '/', which Excel does not allow in sheet names, and
                // writing is still expected to succeed.
                Assert.Equal(4, new ExcelHelper(path).DataTableToExcel(dt, "表/1", true));
                using (ExcelHelper helper = new ExcelHelper(path))
                {
                    // With an empty sheet name and the header flag set, the first row is read back
                    // as column names.
                    DataTable back = helper.ExcelToDataTable(string.Empty, true);
                    Assert.Equal(new[] { "姓名_FIELD_1", "年龄_FIELD_2" }, back.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                    // Two rows rather than three: the blank row is gone and the others keep their
                    // order.
                    Assert.Equal(2, back.Rows.Count);
                    Assert.Equal(new object[] { "张三", "30" }, back.Rows[0].ItemArray);
                    // The empty cell comes back as "" rather than DBNull.
                    Assert.Equal(new object[] { "李四", "" }, back.Rows[1].ItemArray);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void Mail_IsDeliveredToSmtpStandIn()
        {
            // Folder given to the SMTP process; the test expects each received message there as a
            // .eml file.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // The same free-port probe as FreePort, written inline.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // The server executable from TestServer.RunDir runs under mono with the port and
            // folder as quoted arguments; UseShellExecute is false so the process is started
            // directly.
            string exe = Path.Combine(TestServer.RunDir, "SmtpStandIn.exe");
            using (Process server = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + port + " \"" + folder + "\"") { UseShellExecute = false }))
            {
                try
                {
                    // Polls up to 100 times, 100 ms apart (about ten seconds), until the port
                    // accepts connections. If it never does, the test carries on and the send
                    // reports the failure.
                    for (int i = 0; i < 100 && !CanConnect(port); i++)
                    {
                        Thread.Sleep(100);
                    }
                    Result r = MailHelper.Send("noreply@mailhost.example", "user@example.com", "密码找回", "新密码已发送", "127.0.0.1", port, "noreply@mailhost.example", "pw");
                    // Any failure text from the send becomes the assert message.
                    Assert.True(r.Success, r.ErrorString);
                    // Single() requires exactly one .eml file, meaning exactly one message was
                    // delivered.
                    string mail = File.ReadAllText(Directory.GetFiles(folder, "*.eml").Single());
                    // The saved message carries the login user and the envelope recipient as X-
                    // headers, so these lines show that authentication and RCPT TO both took
                    // place.
                    Assert.Contains("X-Auth-User: noreply@mailhost.example", mail);
                    Assert.Contains("X-Rcpt-To: <user@example.com>", mail);
                    // The body is compared in its base64 form of the UTF-8 bytes, which is how the
                    // non-ASCII text appears in the message.
                    Assert.Contains(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("新密码已发送")), mail);
                }
                finally
                {
                    // Stops the server and removes the folder with its files, even when the send
                    // or an assert failed.
                    server.Kill();
                    Directory.Delete(folder, true);
                }
            }
        }

        /// <summary>
        /// Binding port 0 lets the OS choose an unused loopback port, which is read back and
        /// released so the caller can bind it.
        /// </summary>
        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// A TCP connect that succeeds gives true and the client is disposed at once; a refused
        /// connection raises SocketException and gives false.
        /// </summary>
        private static bool CanConnect(int port)
        {
            try
            {
                using (new TcpClient("127.0.0.1", port))
                {
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}

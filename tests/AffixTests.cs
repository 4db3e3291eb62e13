/*
 * Drives attachment handling on a live server through handler.ashx and download.aspx. It covers
 * plain and chunked uploads, merging of pieces, deletion, Excel template download and import, Word
 * and PDF export, and refusals of bad input and of other users' files. Upload builds multipart
 * bodies, Post builds form bodies, and Stored maps a stored name to its path under
 * business/Affix/file so tests can check the files on disk. MakeTable gives import tests an
 * application whose table has three typed fields, and OtherUser switches the session to a newly
 * registered user. Post records the last attachment name in fileName, so export tests read it
 * right after calling Post.
 */
using System;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Dornelor;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>附件上传/分片/合并/删除、Excel 模板与导入、Word/PDF 导出、download.aspx，均经真实服务器</summary>
    [Collection("server")]
    public class AffixTests
    {
        /// <summary>
        /// Shared fixture of the "server" collection; its session carries over between tests, so
        /// each test logs in first in case an earlier one left another user signed in.
        /// </summary>
        readonly TestServer server;

        public AffixTests(TestServer server)
        {
            this.server = server;
        }

        [Fact]
        public void Upload_stores_a_file_and_an_image_with_its_thumbnail()
        {
            server.Login();
            // The answer carries id, currname (the stored name) and url; the url is /Affix/file/
            // plus currname, and the stored bytes equal the UTF-8 text that was sent.
            JObject txt = JObject.Parse(Upload("upload", "up.txt", Encoding.UTF8.GetBytes("附件内容"), "issmall", "1"));
            Assert.True((int)txt["id"] > 0);
            Assert.Equal("/Affix/file/" + txt["currname"], (string)txt["url"]);
            Assert.Equal("附件内容", File.ReadAllText(Stored((string)txt["currname"])));

            // A 400-pixel-wide bitmap is answered with isimg 1, width 350 and a thumbnail named
            // after the stored file with _th before the extension.
            JObject img = JObject.Parse(Upload("upload", "pic.bmp", Bmp(400, 20), "issmall", "1"));
            Assert.Equal(1, (int)img["isimg"]);
            Assert.Equal(350, (int)img["width"]);
            Assert.Equal(Path.GetFileNameWithoutExtension((string)img["currname"]) + "_th.bmp", (string)img["thuname"]);
            // The url of an image answer leads to the thumbnail, not the original.
            byte[] thumb = server.Http.GetByteArrayAsync(server.Url + ((string)img["url"]).TrimStart('/')).Result;
            // Offset 18 of a BMP header holds the width as a little-endian Int32: the thumbnail is
            // 350 wide while the stored original keeps its 400.
            Assert.Equal(350, BitConverter.ToInt32(thumb, 18));
            Assert.Equal(400, BitConverter.ToInt32(File.ReadAllBytes(Stored((string)img["currname"])), 18));
        }

        [Fact]
        public void Pictures_of_the_same_name_keep_their_own_thumbnails()
        {
            server.Login();
            // A 400x40 image scaled to width 350 gets a thumbnail height of 40*350/400 = 35.
            JObject first = JObject.Parse(Upload("upload", "same.bmp", Bmp(400, 40), "issmall", "1"));
            // The 0_ prefix marks a piece at index 0; its url is then handed to upload_ok, which
            // assembles it under the same full name same.bmp.
            string piece = (string)JObject.Parse(Upload("upload", "0_same.bmp", Bmp(700, 40)))["url"];
            JObject second = server.Call("upload_ok", "fnames", piece, "fullname", "same.bmp");
            // Offset 22 is the BMP height: 35 for the first image and 40*350/700 = 20 for the
            // 700-wide one. This shows the second upload of same.bmp did not overwrite the first
            // thumbnail.
            Assert.Equal(new[] { 35, 20 }, new[] { first, second }.Select(f => BitConverter.ToInt32(File.ReadAllBytes(Stored((string)f["thuname"])), 22)));
        }

        [Fact]
        public void Uploadfile_appends_the_pieces_and_registers_the_file()
        {
            server.Login();
            string guid = Guid.NewGuid().ToString();
            string[] pieces = { "AAA", "BBB", "C" };
            JObject last = null;
            for (int i = 0; i < 3; i++)
            {
                // Each piece repeats piecetotal, its zero-based pieceindex, the target filename
                // and the shared affixguid.
                last = JObject.Parse(Upload("uploadfile", "blob", Encoding.ASCII.GetBytes(pieces[i]),
                    "piecetotal", "3", "pieceindex", i.ToString(), "filename", "big.txt", "affixguid", guid));
                // Pieces before the last answer status 201; the last, index 2 of 3, answers 200
                // together with the record id.
                Assert.Equal(i < 2 ? 201 : 200, (int)last["Data"][0]["status"]);
            }
            Assert.True((int)last["Data"][0]["id"] > 0);
            // Pieces are appended in the order sent, into a file named from the base name, an
            // underscore, the guid and the extension.
            Assert.Equal("AAABBBC", File.ReadAllText(Stored("big_" + guid + ".txt")));
            // without an affixguid the first piece answers the one it made, for the next pieces to send
            string made = (string)JObject.Parse(Upload("uploadfile", "blob", Encoding.ASCII.GetBytes("DD"),
                "piecetotal", "2", "pieceindex", "0", "filename", "auto.txt"))["Data"][0]["affixguid"];
            // The second piece reuses the guid the server returned, so both land in
            // auto_<guid>.txt.
            Upload("uploadfile", "blob", Encoding.ASCII.GetBytes("E"), "piecetotal", "2", "pieceindex", "1", "filename", "auto.txt", "affixguid", made);
            Assert.Equal("DDE", File.ReadAllText(Stored("auto_" + made + ".txt")));
        }

        [Fact]
        public void Upload_ok_merges_the_pieces_in_index_order_and_removes_them()
        {
            server.Login();
            string tag = Guid.NewGuid().ToString("N");
            // The index-1 piece is uploaded before the index-0 piece, so the merge must sort by
            // the prefix rather than follow upload or list order.
            string url1 = (string)JObject.Parse(Upload("upload", "1_" + tag + ".txt", Encoding.ASCII.GetBytes("world")))["url"];
            string url0 = (string)JObject.Parse(Upload("upload", "0_" + tag + ".txt", Encoding.ASCII.GetBytes("hello ")))["url"];
            // fnames joins the piece urls with '|'; fullname is the name the merged file is
            // registered under.
            JObject merged = server.Call("upload_ok", "fnames", url1 + "|" + url0, "fullname", "m" + tag + ".txt");
            Assert.True((int)merged["id"] > 0);
            Assert.Equal("hello world", File.ReadAllText(Stored((string)merged["currname"])));
            // After the merge the piece files are gone from the upload folder.
            Assert.False(File.Exists(Stored(url0.Split('/').Last())));
        }

        [Fact]
        public void Del_file_removes_the_record_and_the_stored_file()
        {
            server.Login();
            JObject up = JObject.Parse(Upload("upload", "del.txt", Encoding.ASCII.GetBytes("x"), "issmall", "1"));
            Assert.True(File.Exists(Stored((string)up["currname"])));
            // Deletion removes the stored file as well as the Ot_Affix row; the count comes back
            // as a long.
            Assert.True((bool)server.Call("del_file", "ID", (string)up["id"])["Success"]);
            Assert.False(File.Exists(Stored((string)up["currname"])));
            Assert.Equal(0L, server.Db("select count(1) from Ot_Affix where ID=" + up["id"]));
        }

        [Fact]
        public void Down_imptl_sends_an_excel_template_with_one_column_per_form_field()
        {
            server.Login();
            // t holds {application id, table id, form report id}; the template is requested by the
            // form report.
            int[] t = MakeTable();
            HttpResponseMessage res = server.Http.GetAsync(server.Url + "handler.ashx?optype=down_imptl&RPTID=" + t[2]).Result;
            Assert.Equal("application/octet-stream", res.Content.Headers.ContentType.MediaType);
            string path = Path.GetTempFileName() + ".xlsx";
            File.WriteAllBytes(path, res.Content.ReadAsByteArrayAsync().Result);
            // The header row of the template gives the column names, each made of the field label,
            // an underscore and the field code.
            using (ExcelHelper excel = new ExcelHelper(path))
                Assert.Equal(new[] { "姓名_FIELD_1", "年龄_FIELD_2", "工资_FIELD_3" },
                    excel.ExcelToDataTable(string.Empty, true).Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        }

        [Fact]
        public void Import_data_inserts_the_rows_of_an_uploaded_excel_file()
        {
            server.Login();
            int[] t = MakeTable();
            // The second data row leaves salary empty, which the check below reads through ifnull.
            byte[] xlsx = Xlsx("姓名_FIELD_1,年龄_FIELD_2,工资_FIELD_3", "张三,30,1234.5", "李四,41,");
            JObject r = JObject.Parse(Upload("import_data", "imp.xlsx", xlsx, "RPTID", t[2].ToString(), "appid", t[0].ToString()));
            Assert.Equal("导入完成！共计2条记录！", (string)r["ErrorString"]);
            string code = (string)server.Db("select CODE from Tbl_table where ID=" + t[1]);
            // group_concat with '|' joins the rows as name:age:salary; the empty salary shows as
            // nothing after the last colon.
            Assert.Equal("张三:30:1234.5|李四:41:", server.Db("select group_concat(FIELD_1||':'||FIELD_2||':'||ifnull(FIELD_3,''),'|') from " + code));
            string appId = "imp" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Registers a sync application so the api endpoint accepts getdata calls with this
            // AppID.
            Assert.True((bool)server.Call("add_syncapp", "TBFMC", "三方", "YYMC", "应用", "YYID", appId, "MY", "s", "STATUS", "1")["Success"]);
            // The Data member is itself a JSON string, and the reply's Data is parsed again below.
            string get = new JObject { ["AppID"] = appId, ["FunctionName"] = "getdata", ["Data"] = new JObject { ["RptCode"] = code + "_2", ["PageIndex"] = 1, ["Ver"] = 0 }.ToString() }.ToString();
            Assert.Equal(2, (int)JObject.Parse((string)JObject.Parse(server.Post("api", get, "application/json"))["Data"])["Total"]); // imported rows carry VER 1
        }

        [Fact]
        public void Import_data_ok_merges_the_pieces_then_imports_them()
        {
            server.Login();
            int[] t = MakeTable();
            byte[] xlsx = Xlsx("姓名_FIELD_1,年龄_FIELD_2", "王五,22");
            // The workbook is cut at byte 300 into pieces 0_ and 1_, so it has to be longer than
            // 300 bytes.
            string url0 = (string)JObject.Parse(Upload("upload", "0_imp.xlsx", xlsx.Take(300).ToArray()))["url"];
            string url1 = (string)JObject.Parse(Upload("upload", "1_imp.xlsx", xlsx.Skip(300).ToArray()))["url"];
            // import_data_ok joins the pieces in the given order before importing, then answers
            // like import_data.
            JObject r = server.Call("import_data_ok", "fnames", url0 + "|" + url1, "fullname", "导入.xlsx", "RPTID", t[2].ToString(), "appid", t[0].ToString());
            Assert.Equal("导入完成！共计1条记录！", (string)r["ErrorString"]);
            Assert.Equal("王五", server.Db("select FIELD_1 from " + server.Db("select CODE from Tbl_table where ID=" + t[1]) + " where FIELD_2=22"));
        }

        [Fact]
        public void Exportdocx_sends_a_word_file_holding_the_html()
        {
            server.Login();
            // The HTML is URL-encoded here, and Post encodes the value once more, so the field
            // travels encoded twice.
            byte[] docx = Post("exportdocx", "content", HttpUtility.UrlEncode("<html><body><p>导出 Word 测试</p></body></html>"));
            using (WordprocessingDocument doc = WordprocessingDocument.Open(new MemoryStream(docx), false))
            {
                // The body holds exactly one AltChunk, whose part carries the posted HTML.
                AltChunk chunk = doc.MainDocumentPart.Document.Body.Elements<AltChunk>().Single();
                Assert.Contains("导出 Word 测试", new StreamReader(doc.MainDocumentPart.GetPartById(chunk.Id).GetStream()).ReadToEnd());
            }
            // The Content-Disposition name keeps its quotes, hence the trailing quote after .docx.
            Assert.EndsWith(".docx\"", fileName);
        }

        [Fact]
        public void Exportpdf_sends_a_pdf_with_a_page()
        {
            server.Login();
            byte[] pdf = Post("exportpdf", "content", HttpUtility.UrlEncode("<html><body><p>导出 PDF 测试<br></p></body></html>"));
            Assert.StartsWith("%PDF", Encoding.ASCII.GetString(pdf));
            // [^s] makes the pattern match a page object and not the /Pages tree node.
            Assert.Matches("/Type\\s*/Page[^s]", Encoding.ASCII.GetString(pdf));
            Assert.EndsWith(".pdf\"", fileName);
        }

        [Fact]
        public void Download_serves_a_stored_file_as_an_attachment()
        {
            server.Login();
            JObject up = JObject.Parse(Upload("upload", "dl.bin", new byte[] { 0, 1, 2, 255 }, "issmall", "1"));
            // path takes the stored url and filename the name for the attachment; both are escaped
            // for the query string.
            HttpResponseMessage res = server.Http.GetAsync(server.Url + "download.aspx?path=" + Uri.EscapeDataString((string)up["url"])
                + "&filename=" + Uri.EscapeDataString((string)up["currname"])).Result;
            Assert.Equal("application/octet-stream", res.Content.Headers.ContentType.MediaType);
            Assert.Equal((string)up["currname"], res.Content.Headers.ContentDisposition.FileName.Trim('"'));
            // The body matches byte for byte, including 0 and 255.
            Assert.Equal(new byte[] { 0, 1, 2, 255 }, res.Content.ReadAsByteArrayAsync().Result);
            // The vertype form serves files from business/version by name.
            Directory.CreateDirectory(Path.Combine(server.Dir, "business", "version"));
            File.WriteAllText(Path.Combine(server.Dir, "business", "version", "x.valrotec"), "v1");
            Assert.Equal("v1", server.Get("download.aspx?vertype=x.valrotec"));
        }

        [Fact]
        public void Attachment_jobs_refuse_missing_pieces_and_files_of_other_users()
        {
            server.Login();
            // With no file part, the upload answers id 0.
            Assert.Equal(0, (int)JObject.Parse(Upload("upload", null, null, "issmall", "1"))["id"]);
            // pieceindex 2 lies outside 0..piecetotal-1 and is refused.
            Assert.Equal("参数不合法！", (string)JObject.Parse(Upload("uploadfile", "b", new byte[] { 1 },
                "piecetotal", "2", "pieceindex", "2", "filename", "x.txt"))["ErrorString"]);
            // Merging a piece that was never uploaded answers a message containing 不存在.
            Assert.Contains("不存在", server.Send("upload_ok", "fnames", "/Affix/file/0_none.txt", "fullname", "x.txt"));
            File.WriteAllText(Path.Combine(server.Dir, "business", "0_keep.txt"), "k"); // pieces come from the upload folder only
            Assert.Contains("不存在", server.Send("upload_ok", "fnames", "/0_keep.txt", "fullname", "k.txt"));
            Assert.True(File.Exists(Path.Combine(server.Dir, "business", "0_keep.txt")));
            // An affixguid with a path step is refused before anything is written.
            Assert.Equal("参数不合法！", (string)JObject.Parse(Upload("uploadfile", "b", new byte[] { 1 },
                "piecetotal", "1", "pieceindex", "0", "filename", "x.txt", "affixguid", "../x"))["ErrorString"]);
            // no pages the server would run
            Assert.Equal(0, (int)JObject.Parse(Upload("upload", "p.aspx", new byte[] { 1 }, "issmall", "1"))["id"]);
            string piece = (string)JObject.Parse(Upload("upload", "0_p.txt", new byte[] { 1 }))["url"];
            // A piece with a harmless name is still refused when its full name has a page
            // extension.
            Assert.Equal("不允许上传该类型文件！", (string)server.Call("upload_ok", "fnames", piece, "fullname", "p.ashx")["msg"]);
            Assert.Equal("不允许上传该类型文件！", (string)JObject.Parse(Upload("uploadfile", "b", new byte[] { 1 },
                "piecetotal", "1", "pieceindex", "0", "filename", "p.aspx"))["ErrorString"]);
            // del_file without ID answers 缺少参数！, and an unknown ID answers 未找到！.
            Assert.Equal("缺少参数！", (string)server.Call("del_file")["ErrorString"]);
            Assert.Equal("未找到！", (string)server.Call("del_file", "ID", "999999")["ErrorString"]);
            JObject up = JObject.Parse(Upload("upload", "mine.txt", new byte[] { 7 }, "issmall", "1"));
            // A download link for this user's file, tried again after switching users.
            string download = "download.aspx?path=" + Uri.EscapeDataString((string)up["url"]) + "&filename=" + Uri.EscapeDataString((string)up["currname"]);
            Assert.StartsWith("文件不存在！", Page("download.aspx?path=/Affix/file/none.txt"));
            Assert.StartsWith("文件不存在！", Page("download.aspx?path=/web.config")); // only from the attachment folder
            Assert.StartsWith("文件不存在！", Page("download.aspx?vertype=valrotec/../../web.config")); // only from the version folder

            OtherUser();
            // The other user sees neither the record nor the download, and the stored file
            // remains.
            Assert.Equal("未找到！", (string)server.Call("del_file", "ID", (string)up["id"])["ErrorString"]);
            Assert.StartsWith("不存在！", Page(download));
            Assert.True(File.Exists(Stored((string)up["currname"])));
        }

        [Fact]
        public void Import_refuses_wrong_columns_bad_values_and_tables_of_other_users()
        {
            server.Login();
            int[] t = MakeTable();
            // Sends the given rows as a workbook to import_data against the form of t and returns
            // its ErrorString.
            Func<string[], string> import = rows => (string)JObject.Parse(Upload("import_data", "i.xlsx", Xlsx(rows),
                "RPTID", t[2].ToString(), "appid", t[0].ToString()))["ErrorString"];
            // down_imptl without RPTID answers an empty body.
            Assert.Equal("", server.Send("down_imptl"));
            Assert.Equal("导入失败！无 rptid", (string)server.Call("import_data")["ErrorString"]);
            // Each header has to be label_code; a bare label is refused.
            Assert.Equal("导入失败！姓名列不合规范，正确格式：姓名_name。", import(new[] { "姓名,年龄_FIELD_2", "x,1" }));
            Assert.Equal("导入失败！无 FIELD_9字段", import(new[] { "其他_FIELD_9", "x" }));
            // Row numbers count the header as row 1, so the first data row is 第2行.
            Assert.Equal("导入失败！第2行  字段年龄_FIELD_2值不是整数！", import(new[] { "年龄_FIELD_2", "abc" }));
            Assert.Equal("导入失败！第2行  字段工资_FIELD_3值不是数字！", import(new[] { "工资_FIELD_3", "x1" }));
            OtherUser();
            // The answer for another user's report begins with spaces.
            Assert.Equal("    无权！", import(new[] { "姓名_FIELD_1", "x" }));
            // None of the refused imports left a row in the table.
            Assert.Equal(0L, server.Db("select count(1) from " + server.Db("select CODE from Tbl_table where ID=" + t[1])));
        }

        [Fact]
        public void Export_without_content_answers_the_error_text()
        {
            server.Login();
            Assert.StartsWith("对不起，导出异常", Encoding.UTF8.GetString(Post("exportdocx")));
            Assert.StartsWith("对不起，导出异常", Encoding.UTF8.GetString(Post("exportpdf")));
        }

        /// <summary>multipart POST (一个文件 + 表单字段) 到 handler.ashx?optype=...</summary>
        string Upload(string optype, string file, byte[] data, params string[] form)
        {
            // A fresh boundary per request, so it cannot appear in the text parts.
            string b = "----affix" + Guid.NewGuid().ToString("N");
            MemoryStream ms = new MemoryStream();
            Action<string> w = s => { byte[] x = Encoding.UTF8.GetBytes(s); ms.Write(x, 0, x.Length); };
            // form holds name/value pairs, so its length has to be even.
            for (int i = 0; i < form.Length; i += 2)
                w("--" + b + "\r\nContent-Disposition: form-data; name=\"" + form[i] + "\"\r\n\r\n" + form[i + 1] + "\r\n");
            // A null file leaves out the file part, which the refusal test relies on.
            if (file != null)
            {
                w("--" + b + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + file + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                ms.Write(data, 0, data.Length);
                w("\r\n");
            }
            w("--" + b + "--\r\n");
            ByteArrayContent content = new ByteArrayContent(ms.ToArray());
            // Added without validation so the boundary parameter is kept in the header exactly as
            // written.
            content.Headers.TryAddWithoutValidation("Content-Type", "multipart/form-data; boundary=" + b);
            return server.Http.PostAsync(server.Url + "handler.ashx?optype=" + optype, content).Result.Content.ReadAsStringAsync().Result;
        }

        string fileName; // of the last Post's attachment

        byte[] Post(string optype, params string[] form)
        {
            // Pairs form[2i]=form[2i+1], values URL-encoded and joined with '&'; a trailing odd
            // element is ignored.
            string body = string.Join("&", Enumerable.Range(0, form.Length / 2).Select(i => form[2 * i] + "=" + HttpUtility.UrlEncode(form[2 * i + 1])));
            StringContent content = new StringContent(body, Encoding.UTF8, "application/x-www-form-urlencoded");
            HttpResponseMessage res = server.Http.PostAsync(server.Url + "handler.ashx?optype=" + optype, content).Result;
            // Null when the answer has no Content-Disposition, as with the error text of a failed
            // export.
            fileName = res.Content.Headers.ContentDisposition?.FileName;
            return res.Content.ReadAsByteArrayAsync().Result;
        }

        /// <summary>.aspx 页面（服务器以 gzip 发送）</summary>
        string Page(string path)
        {
            byte[] b = server.Http.GetByteArrayAsync(server.Url + path).Result;
            // Pages arrive gzip-compressed and are unpacked by hand.
            using (GZipStream gz = new GZipStream(new MemoryStream(b), CompressionMode.Decompress))
                return new StreamReader(gz).ReadToEnd();
        }

        string Stored(string name)
        {
            return Path.Combine(server.Dir, "business", "Affix", "file", name);
        }

        /// <summary>应用 + 表 + 三个字段（姓名 字符、年龄 整数、工资 数值），返回 {应用ID, 表ID, 表单报表ID}</summary>
        int[] MakeTable()
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            // RESTYPE 1 adds an application; the answer's Data[0] is its id.
            int app = (int)server.Call("add_resource", "NAME", "导入应用" + tag, "RESTYPE", "1")["Data"][0];
            int table = (int)server.Call("add_table", "NAME", "人员" + tag, "APPID", app.ToString())["Data"][0];
            // Field types: 3 for the text name, 1 for the integer age, 2 for the numeric salary.
            foreach (string[] f in new[] { new[] { "姓名", "3" }, new[] { "年龄", "1" }, new[] { "工资", "2" } })
                Assert.True((bool)server.Call("add_field", "PID", table.ToString(), "NAME", f[0], "TYPE", f[1])["Success"]);
            // The form report is the Rpt_report row with TYPE 1 for the table; Db returns a long,
            // hence Convert.
            return new[] { app, table, Convert.ToInt32(server.Db("select ID from Rpt_report where TYPE=1 and TABLEID=" + table)) };
        }

        /// <summary>第一行为列名，逗号分隔</summary>
        static byte[] Xlsx(params string[] rows)
        {
            DataTable dt = new DataTable();
            foreach (string c in rows[0].Split(',')) dt.Columns.Add(c);
            // Each later line is split on commas into one row's values, so values cannot contain
            // commas.
            foreach (string r in rows.Skip(1)) dt.Rows.Add(r.Split(','));
            string path = Path.GetTempFileName() + ".xlsx";
            new ExcelHelper(path).DataTableToExcel(dt, "S", true);
            return File.ReadAllBytes(path);
        }

        /// <summary>24 位 BMP</summary>
        static byte[] Bmp(int width, int height)
        {
            // Row bytes are rounded up to a multiple of 4, for example width 5 gives 15 bytes,
            // stored as 16.
            int stride = (width * 3 + 3) / 4 * 4;
            // 54 bytes of header: a 14-byte file header followed by a 40-byte info header.
            byte[] b = new byte[54 + stride * height];
            b[0] = (byte)'B'; b[1] = (byte)'M';
            // Total file size at offset 2 and pixel-data offset 54 at offset 10.
            BitConverter.GetBytes(b.Length).CopyTo(b, 2);
            BitConverter.GetBytes(54).CopyTo(b, 10);
            BitConverter.GetBytes(40).CopyTo(b, 14);
            BitConverter.GetBytes(width).CopyTo(b, 18);
            BitConverter.GetBytes(height).CopyTo(b, 22);
            // One colour plane and 24 bits per pixel.
            b[26] = 1; b[28] = 24;
            // Pixel bytes follow a repeating i % 251 pattern instead of zeros.
            for (int i = 54; i < b.Length; i++) b[i] = (byte)(i % 251);
            return b;
        }

        /// <summary>自行注册并登录另一个用户</summary>
        void OtherUser()
        {
            string name = "afx" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The new name has a random suffix, so registration does not clash between runs.
            Assert.True((bool)server.Call("register", "YHM", name, "NC", name, "PWD", "123456", "PWD2", "123456", "EMAIL", name + "@x.cn")["Success"]);
            Assert.True((bool)server.Login(name)["Success"]);
        }
    }
}

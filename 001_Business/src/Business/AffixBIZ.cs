/*
 * Stores, merges, deletes and exports attachment files for HTTP handlers, keeping files on disk
 * under ~/Affix/file and one Ot_Affix row per finished file. Upload saves a single posted file and
 * only records it when issmall is "1". UploadFile appends chunked pieces to one part file and
 * records it on the last piece. UploadOK concatenates separately named pieces through FileMerge.
 * DelFile removes a row owned by the session user and then its file, and the two export handlers
 * turn posted HTML into Word or PDF. Each method ending in HND calls its worker and writes the
 * returned object as JSON, and all database access goes through the instance's _Qy_Dbcontext.
 */
using Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Dornelor;
using System.IO;
using System.Drawing;
using System.Data;

namespace Business
{
    /// <summary>
    /// Every upload path names and reads files in the same ~/Affix/file directory and builds URLs
    /// as "/Affix/file/" plus the stored name, so these two must stay in step.
    /// </summary>
    public class AffixBIZ
    {
        /// <summary>
        /// Each instance opens its own context from the "fyydbconn" connection name, and it is used
        /// for every fetch, insert and delete below.
        /// </summary>
        public Qy_Dbcontext _Qy_Dbcontext = new Qy_Dbcontext("fyydbconn");

        /// <summary>
        /// ASP.NET 会执行的文件后缀，不允许上传到网站目录
        /// </summary>
        private static readonly string[] ExecExts = { ".aspx", ".ashx", ".asmx", ".soap", ".svc" };

        /// <summary>
        /// Trailing dots and spaces are trimmed and the result lowercased before the lookup, so
        /// ".ASPX" and ".aspx. " both match ".aspx". An empty extension (no dot in the name)
        /// matches nothing.
        /// </summary>
        private static bool IsExecExt(string ext)
        {
            return ExecExts.Contains(ext.TrimEnd('.', ' ').ToLower());
        }

        #region 附件文件上传

        /// <summary>
        /// 检验文件是否允许读，只校验数据库表中是否有记录
        /// </summary>
        /// <param name="filename"></param>
        public bool CanReadAffix(string filename)
        {
            // The lookup keys on both the stored name and the session user's id, so a file
            // uploaded by another user, or one saved without a row, yields false. Only the row's
            // existence is checked, not the file on disk.
            Ot_Affix affix = this._Qy_Dbcontext.Ot_Affix.Fetch(new Ot_Affix { CURNAME = filename, USERID = ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID) }
                );
            if (affix == null)
            {
                return false;
            }
            return true;
        }

        #region 波表单图片及附件上传

        /// <summary>
        /// 上传文件处理器
        /// </summary>
        /// <param name="context"></param>
        public void UploadHND(HttpContext context)
        {
            // A rejected or empty request still produces a FileURL, carrying only msg or default
            // values, so the client always receives JSON.
            FileURL file = Upload(context);
            string jsonRtn = JsonHelper.SerializeObject(file);
            HttpHelper.ResponseJsonWrite(jsonRtn);
        }

        /// <summary>
        /// 文件上传,返回文件URL，返回原始文件、缩展文件
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public FileURL Upload(HttpContext context)
        {
            FileURL file = new FileURL();
            // The upload directory is created on demand, so the first upload after deployment does
            // not fail on SaveAs.
            string path = context.Server.MapPath("~/Affix/file");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            HttpFileCollection uploadFiles = System.Web.HttpContext.Current.Request.Files;
            // With no posted file, an empty FileURL is returned and nothing is written.
            if (uploadFiles.Count == 0)
            {
                return file;
            }

            string issmall = System.Web.HttpContext.Current.Request["issmall"];
            string affixGUID = System.Web.HttpContext.Current.Request["affixguid"];
            // The GUID is only stored when issmall is "1". Passing an existing affixguid puts the
            // new row in the same group as earlier ones.
            if (string.IsNullOrEmpty(affixGUID))
            {
                affixGUID = Guid.NewGuid().ToString();
            }

            // Only the first posted file is processed and any others are ignored.
            HttpPostedFile uploadFile = System.Web.HttpContext.Current.Request.Files[0];
            string ext = Path.GetExtension(uploadFile.FileName);
            // The check happens before SaveAs, so a rejected file never reaches disk.
            if (IsExecExt(ext))
            {
                file.msg = "不允许上传该类型文件！";
                return file;
            }
            // The stored name is the original base name, "_", an 18-digit timestamp and the
            // original extension, for example "report.pdf" becomes "report_" plus 18 digits plus
            // ".pdf".
            string currName = Path.GetFileNameWithoutExtension(uploadFile.FileName) + "_" + DateTime.Now.ToString("yyyyMMddhhmmssffff") + ext;


            string savepath = string.Format("{0}/{1}", path, currName);

            uploadFile.SaveAs(savepath);
            file.currname = currName;
            file.origname = Path.GetFileName(uploadFile.FileName);
            // The thumbnail name and URL default to the full file and are only replaced when a
            // thumbnail is successfully created below.
            file.thuname = currName;
            file.url = "/Affix/file/" + currName;
            file.isimg = 0;
            file.ext = ext;

            // Without issmall "1", the file stays on disk with no Ot_Affix row, id and affixguid
            // are left unset, and CanReadAffix will report false for it.
            if (issmall == "1")
            {
                Ot_Affix affixobj;
                ExecuteResult result;

                // The extension is compared as-is, so only these exact lowercase forms are treated
                // as images.
                if (ext ==".gif" || ext==".jpg" || ext==".jpeg" || ext==".bmp" || ext ==".png" )
                {
                    file.isimg = 1;

                    // The saved file is opened as a Bitmap only to read its width. For an
                    // 800-pixel image, width is reported as 350 and a 350-wide copy named base
                    // plus "_th" plus ext is requested.
                    System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(savepath);
                    file.width = bitmap.Size.Width;
                    if (file.width > 350)
                    {
                        file.width = 350;
                        string thumbail = Path.GetFileNameWithoutExtension(currName) + "_th" + ext;
                        string thsavepath = string.Format("{0}/{1}", path, thumbail);
                        string createresult = ImageHelper.CreateThumbnailImage(savepath, thsavepath, 350);
                        // An empty string from CreateThumbnailImage is taken as success. On any
                        // other value the response keeps pointing at the full-size file.
                        if (string.IsNullOrEmpty(createresult))
                        {
                            file.thuname = thumbail;
                            file.url = "/Affix/file/" + file.thuname;
                        }
                    }
                    // Disposing releases the handle the Bitmap holds on the saved file.
                    bitmap.Dispose();
                }

                affixobj = new Ot_Affix();                    
                affixobj.AFFIXGUID = affixGUID;
                affixobj.CURNAME = currName;
                affixobj.ORINAME = file.origname;
                affixobj.THUNAME = file.thuname;
                affixobj.USERID = ConvertExt.ToInt(SessionBIZ.FetchCurrUser(true).ID);
                affixobj.ADDTIME = DateTime.Now;
                affixobj.EDITTIME = DateTime.Now;

                // The row records both the stored name and the thumbnail name (equal when no
                // thumbnail was made), so later lookups by CURNAME find it.
                result = _Qy_Dbcontext.Ot_Affix.Insert(affixobj);
                if (result.Success)
                {
                    // The id and affixguid are only filled in when the insert succeeds, and a
                    // failed insert still leaves the file on disk.
                    file.id = ConvertExt.ToInt(result.ID);
                    file.affixguid = affixGUID;
                }
            }
            return file;
        }

        #endregion

        #region 版本上传

        /// <summary>
        /// 上传一个完整文件
        /// </summary>
        /// <param name="context"></param>
        public void UploadOKHND(HttpContext context)
        {
            FileURL file = UploadOK(context);
            string jsonRtn = JsonHelper.SerializeObject(file);
            HttpHelper.ResponseJsonWrite(jsonRtn);
        }

        /// <summary>
        /// 上传一个完整文件
        /// </summary>
        /// <param name="context"></param>
        public FileURL UploadOK(HttpContext context)
        {
            // The pieces named in fnames must already sit in ~/Affix/file. This method only merges
            // them, it does not receive them.
            FileURL file = new FileURL();
            
            //多个分片文件
            string fnames = context.Request["fnames"];

            //原始文件名
            string fullName = context.Request["fullname"];

            string affixGUID = System.Web.HttpContext.Current.Request["affixguid"];
            if (string.IsNullOrEmpty(affixGUID))
            {
                affixGUID = Guid.NewGuid().ToString();
            }

            // Missing fnames or fullname returns an empty FileURL without a message.
            if (string.IsNullOrEmpty(fnames) || string.IsNullOrEmpty(fullName))
            {
                return file;
            }

            //获取文件列表
            string[] fnameArr = fnames.Split('|');
            if (fnameArr.Length == 0)
            {
                return file;
            }

            //根目录
            string fatherPath = context.Server.MapPath("~/");
            //文件列表
            List<PieceFile> fileList = new List<PieceFile>();
           
            foreach (string fnameitem in fnameArr)
            {
                // Each entry is cut to its last path segment, so pieces are always read from
                // Affix/file. The text before the first underscore is the order index, for example
                // "3_abc.part" gives 3. A non-numeric prefix throws FormatException, which is not
                // caught here.
                string[] fnametmpArr = fnameitem.Split('\\', '/');
                string fnametmp = fnametmpArr[fnametmpArr.Length - 1];
                fnametmpArr = fnametmp.Split('_');
                int tmpIndex = Convert.ToInt32(fnametmpArr[0]);
                PieceFile piece = new PieceFile();
                piece.Index = tmpIndex;
                piece.FileName = "Affix/file/" + fnametmp; //分片只从上传目录读取
                fileList.Add(piece);
            }
            // Pieces are merged in index order regardless of request order, and OrderBy keeps
            // request order among equal indexes.
            fileList = fileList.OrderBy(p => p.Index).ToList();

            //文件后缀
            string ext = Path.GetExtension(fullName );
            // The extension of the full name, not of the pieces, decides rejection, and this
            // happens before any piece is merged or deleted.
            if (IsExecExt(ext))
            {
                file.msg = "不允许上传该类型文件！";
                return file;
            }

            file.ext = ext;
            file.origname = fullName;
            string currName = Path.GetFileNameWithoutExtension(fullName) + "_" + DateTime.Now.ToString("yyyyMMddhhmmssffff") + ext;
            string fullPath = string.Format("{0}/{1}", fatherPath + "Affix/file", currName);

            // FileMerge throws if the list is empty or a piece is missing, and the exception
            // propagates to the caller with no row inserted.
            FileMerge(context, fileList, fullPath);

            file.currname = currName;
            file.thuname = currName;
            file.url = "/Affix/file/" + currName;

            // This mirrors the thumbnail step in Upload. Width is capped to 350 after the attempt,
            // so the reported width is the same whether or not the thumbnail succeeded.
            if (ext == ".gif" || ext == ".jpg" || ext == ".jpeg" || ext == ".bmp" || ext == ".png")
            {
                file.isimg = 1;
                System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(fullPath);
                file.width = bitmap.Size.Width;
                if (file.width > 350)
                {
                    string thumbail = Path.GetFileNameWithoutExtension(currName) + "_th" + ext;
                    string thsavepath = string.Format("{0}/{1}", fatherPath + "Affix/file", thumbail);
                    string createresult = ImageHelper.CreateThumbnailImage(fullPath, thsavepath, 350);
                    if (string.IsNullOrEmpty(createresult))
                    {
                        file.thuname = thumbail;
                        file.url = "/Affix/file/" + file.thuname;
                    }
                    file.width = 350;
                }
                bitmap.Dispose();
            }


            // Unlike Upload, a row is inserted for every merged file, with no issmall condition.
            Ot_Affix affixobj;
            ExecuteResult result;
            affixobj = new Ot_Affix();
            affixobj.AFFIXGUID = affixGUID;
            affixobj.CURNAME = currName;
            affixobj.ORINAME = file.origname;
            affixobj.THUNAME = file.thuname;
            affixobj.USERID = ConvertExt.ToInt(SessionBIZ.FetchCurrUser(true).ID);
            affixobj.ADDTIME = DateTime.Now;
            affixobj.EDITTIME = DateTime.Now;

            result = _Qy_Dbcontext.Ot_Affix.Insert(affixobj);
            if (result.Success)
            {
                file.id = ConvertExt.ToInt(result.ID);
                file.affixguid = affixGUID;
            }
            return file;
        }

        /// <summary>
        /// 文件合并
        /// </summary>
        /// <param name="context"></param>
        /// <param name="files">文件列表，按照顺序</param>
        /// <param name="fullName">文件合并后路径</param>
        public void FileMerge(HttpContext context, List<PieceFile> files, string fullName)
        {
            // An empty list is rejected before the output file is created.
            if (!(files.Count > 0))
            {
                throw new Exception("文件列表为空");
            }

            string path = context.Server.MapPath("~/");
            foreach (PieceFile file in files)
            {
                // All pieces are checked before output starts, so a missing piece throws without
                // creating or truncating the target.
                if (!File.Exists(path + file.FileName))
                {
                    throw new Exception(string.Format("文件{0}不存在", file.ToString()));
                }
            }
            // Pieces are copied through a 102400-byte buffer, so no whole piece is held in memory.
            byte[] buffer = new byte[102400];
            // FileMode.Create truncates any existing file with the same path.
            using (FileStream full = new FileStream(fullName, FileMode.Create))
            {
                int readLength = 0;
                FileStream fs = null;
                for (int i = 0; i < files.Count; i++)
                {
                    string spath = path + files[i].FileName;
                    using (fs = new FileStream(spath, FileMode.Open))
                    {
                        while ((readLength = fs.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            full.Write(buffer, 0, readLength);
                        }
                    }
                    // Each piece is deleted right after it is copied. If a later piece fails to
                    // open, the earlier pieces are already gone and the output holds only part of
                    // the data.
                    File.Delete(spath);
                }
            }

        }

        #endregion

        /// <summary>
        /// 删除文件，处理器
        /// </summary>
        /// <param name="context"></param>
        public void DelFileHND(HttpContext context)
        {
            Result result = DelFile(context);
            string jsonRtn = JsonHelper.SerializeObject(result);
            HttpHelper.ResponseJsonWrite(jsonRtn);
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="context"></param>
        public Result DelFile(HttpContext context)
        {
            Result result = new Result();
            try
            {
                // The ID request value is required, and an empty or absent value returns "缺少参数！".
                string idStr = context.Request["ID"];
                if (string.IsNullOrEmpty(idStr))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }
                int id = ConvertHelper.stringToInt(idStr);
                Ot_Affix affix = _Qy_Dbcontext.Ot_Affix.Fetch(id);
                if (affix == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }
                // A row owned by another user gets the same "未找到！" reply as a missing row, so
                // callers cannot tell the two cases apart.
                if (affix.USERID != SessionBIZ.FetchCurrUser().ID)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }


                // The row is deleted first and the file only after that succeeds. A file already
                // missing from disk is ignored.
                ExecuteResult execresult = _Qy_Dbcontext.Ot_Affix.Delete(id);
                if (execresult.Success)
                {
                    string deletePath = System.Web.HttpContext.Current.Server.MapPath("~/Affix/file/" + affix.CURNAME);
                    if (File.Exists(deletePath))
                    {
                        File.Delete(deletePath);
                    }
                }

                // The outcome and message come straight from the database delete.
                result.Success = execresult.Success;
                result.ErrorString = execresult.ResultString;

                return result;
            }
            catch (Exception e)
            {
                result.Success = false;
                // Any exception becomes a failed Result carrying the full exception text.
                result.ErrorString = e.ToString();
                return result;
            }
        }

        #region 大中小型上传

        /// <summary>
        /// 分片文件上传，处理器
        /// </summary>
        /// <param name="context"></param>
        public void UploadFileHND(HttpContext context)
        {
            Result<FileURL> result = UploadFile(context);
            string jsonRtn = JsonHelper.SerializeObject(result);
            HttpHelper.ResponseJsonWrite(jsonRtn);
        }

        /// <summary>
        /// 分片文件上传
        /// </summary>
        /// <param name="context"></param>
        public Result<FileURL> UploadFile(HttpContext context)
        {
            // Data always holds exactly one FileURL on success; its status tells the client what
            // happened.
            Result<FileURL> result = new Result<FileURL>();
            result.Data = new List<FileURL>();
            FileURL file = new FileURL();

            //分片文件总数
            string total = System.Web.HttpContext.Current.Request["piecetotal"];
            //分片序号
            string index = System.Web.HttpContext.Current.Request["pieceindex"];
            string affixGUID = System.Web.HttpContext.Current.Request["affixguid"];
            //分片文件名
            string fileName = System.Web.HttpContext.Current.Request["filename"];
            try
            {
                // Convert.ToInt32 turns a missing value into 0 and throws FormatException on
                // non-numeric text, which the catch below turns into a failed Result.
                int nTotal = Convert.ToInt32(total);
                int nIndex = Convert.ToInt32(index);
                //文件存放路径
                string path = context.Server.MapPath("~/Affix/file");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                HttpFileCollection uploadFiles = System.Web.HttpContext.Current.Request.Files;

                // Rejects requests with no file, missing fields, an index not below the total, or
                // an affixguid containing a slash or backslash. The affixguid becomes part of the
                // file path.
                if (uploadFiles.Count == 0 || string.IsNullOrEmpty(total) || string.IsNullOrEmpty(index) || string.IsNullOrEmpty(fileName) || nIndex >= nTotal
                    || (affixGUID ?? "").IndexOfAny(new[] { '/', '\\' }) >= 0)
                {
                    result.Success = false;
                    result.ErrorString = "参数不合法！";
                    return result;
                }

                // A GUID is generated only for the first piece. Later pieces must send back the
                // value returned at the end of this method so they append to the same part file.
                if (string.IsNullOrEmpty(affixGUID) && nIndex == 0)
                {
                    affixGUID = Guid.NewGuid().ToString();
                }

                string ext = Path.GetExtension(fileName);
                if (IsExecExt(ext))
                {
                    result.Success = false;
                    result.ErrorString = "不允许上传该类型文件！";
                    return result;
                }

                // Every piece of one upload maps to the same path, for example "video.mp4" with
                // GUID g gives "video_g.mp4". Pieces therefore have to arrive in index order,
                // since each one is appended.
                string partname = path + "/" + Path.GetFileNameWithoutExtension(fileName) + "_" + affixGUID + ext;

                // FileMode.Append creates the part file on the first piece and extends it on each
                // later one.
                using (FileStream fs = new FileStream(partname, FileMode.Append, FileAccess.Write))
                {
                    using (BinaryWriter writer = new BinaryWriter(fs))
                    {
                        BinaryReader reader = new BinaryReader(uploadFiles[0].InputStream);
                        // The whole piece is read into memory before writing.
                        Byte[] bts = reader.ReadBytes((Int32)uploadFiles[0].InputStream.Length);
                        writer.Write(bts);
                    }
                }

                // Only the last piece, where the index equals total minus 1, finishes the upload.
                // The part file is used directly as the stored file, with no rename or merge.
                if (nIndex == nTotal - 1)
                {
                    //最后一段
                    file.currname = Path.GetFileName(partname);
                    file.origname = fileName;
                    file.url = "/Affix/file/" + file.currname;
                    file.isimg = 0;
                    file.ext = ext;

                    Ot_Affix affixobj;
                    ExecuteResult execresult;

                    // Images are only measured here, with the width capped at 300, and no
                    // thumbnail is made, so THUNAME is stored empty.
                    if (ext == ".gif" || ext == ".jpg" || ext == ".jpeg" || ext == ".bmp" || ext == ".png")
                    {
                        file.isimg = 1;
                        System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(partname);
                        file.width = bitmap.Size.Width;
                        if (file.width > 300)
                        {
                            file.width = 300;
                        }
                        bitmap.Dispose();
                    }
                    affixobj = new Ot_Affix();
                    affixobj.AFFIXGUID = affixGUID;
                    affixobj.CURNAME = file.currname;
                    affixobj.ORINAME = file.origname;
                    affixobj.THUNAME = string.Empty;
                    affixobj.USERID = ConvertExt.ToInt(SessionBIZ.FetchCurrUser(true).ID);
                    affixobj.ADDTIME = DateTime.Now;
                    affixobj.EDITTIME = DateTime.Now;

                    execresult = _Qy_Dbcontext.Ot_Affix.Insert(affixobj);
                    if (execresult.Success)
                    {
                        file.id = ConvertExt.ToInt(execresult.ID);
                        file.affixguid = affixGUID;
                        // Status 200 means the row was inserted, and 500 means the file is
                        // complete but the insert failed.
                        file.status = 200;
                    }
                    else
                    {
                        file.status = 500;
                    }
                }
                else
                {
                    // Intermediate pieces return 201 and the GUID, which lets a client that sent
                    // none on the first piece continue with it.
                    file.affixguid = affixGUID; //首段未带 affixguid 时，把生成的返回给后续分片
                    file.status = 201;
                }
                result.Data.Add(file);
                // Success is true whenever the piece was written, even when the final insert
                // reported 500.
                result.Success = true;
            }
            catch (Exception e)
            {
                result.Success = false;
                result.ErrorString = e.ToString();
            }

            return result;
        }

        #endregion

        #region 导出Word

        public void ExportDocxHND(HttpContext context)
        {
            try
            {
                // The posted content is URL-decoded once more before DocxHelper.HtmlToWord
                // receives it.
                string htmlContent = context.Request["content"];
                htmlContent = HttpUtility.UrlDecode(htmlContent);
                DocxHelper.HtmlToWord(htmlContent);
            }
            catch (Exception ex)
            {
                // Failures are written as plain text with the exception details, instead of JSON.
                context.Response.Write("对不起，导出异常（若有数据丢失，请在主界面近期草稿中恢复。）："+ex.ToString());
            }

        }

        #endregion

        #region 导出Pdf

        public void ExportPdfHND(HttpContext context)
        {
            try
            {
                string htmlContent = context.Request["content"];
                htmlContent = HttpUtility.UrlDecode(htmlContent);
                // These replacements close the img tags that end in the placeholder attribute or
                // in ".png", and the br tags, before the HTML is handed to PDFHelper.HtmlToPDF.
                htmlContent = htmlContent.Replace("var img='占位符'\">", "\" />");
                htmlContent = htmlContent.Replace(".png\">", ".png\" />");
                htmlContent = htmlContent.Replace("<br>", "<br/>");
                PDFHelper.HtmlToPDF(htmlContent);
            }
            catch (Exception ex)
            {
                // As with the Word export, any failure is written to the response as plain text
                // with the exception details.
                context.Response.Write("对不起，导出异常（若有数据丢失，请在主界面近期草稿中恢复。）：" + ex.ToString());
            }

        }
        #endregion
        #endregion
    }
}

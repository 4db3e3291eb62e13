/*
 * Sends a file download. The file is chosen either by an explicit path request value or, when path
 * is absent, by a vertype value mapped to a file under /version. An optional filename value must
 * first pass AffixBIZ.CanReadAffix. The resolved file is sent through HttpHelper.DownLoadFile only
 * if it exists and sits directly in ~/Affix/file (path given) or ~/version (no path); otherwise a
 * plain text message is written.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Dornelor;
using Business;
using System.IO;

namespace sysavio
{
    public partial class download : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // An empty but present path is not null, so it skips the vertype branch.
            string path = Request["path"];
            if (path == null)
            {
                string vertype = Request["vertype"];
                if (string.IsNullOrEmpty(vertype))
                    return;
                if (vertype.ToLower().Contains("valrotec"))
                {
                    path = "/version/"+vertype;
                }
                else
                {
                    // The vertype values "and" and "desk" pass this check but set no path, so they
                    // stop at the null test below.
                    if (!vertype.Equals("win") && !vertype.Equals("and") && !vertype.Equals("desk"))
                        return;
                    if (vertype.Equals("win"))
                    {
                        path = "/version/FYY柠檬Setup"+SettingBIZ.WINVER+".exe";
                    }
                }
                if (path == null)
                    return;
            }
            AffixBIZ affixBIZ = new AffixBIZ();
            if (!string.IsNullOrEmpty(Request["filename"]))
            {
                if (!affixBIZ.CanReadAffix(Request["filename"]))
                {
                    Response.Write("不存在！");
                    return;
                }
            }
            string filename = "";
            // The download name is the last '/' segment; for example, /version/a.exe gives a.exe.
            var arr = path.Split('/');
            filename = arr[arr.Length - 1];
            string transferedPath = Server.MapPath(path);
            FileInfo fileInfo = new FileInfo(transferedPath);
            //带 path 时只下载附件目录内的文件，否则只下载版本目录内的文件
            if (fileInfo.Exists && fileInfo.DirectoryName == Server.MapPath(Request["path"] == null ? "~/version" : "~/Affix/file"))
            {
                Result result = HttpHelper.DownLoadFile(Server.UrlEncode(filename), transferedPath);
                if (!result.Success)
                    Response.Write(result.ErrorString);
            }
            else
            {
                Response.Write("文件不存在！");
            }
        }
    }

}

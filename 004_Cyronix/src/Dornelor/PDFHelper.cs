/*
 * Converts an HTML string to PDF by running the wkhtmltopdf program on temp files, then streams
 * the PDF to the current HTTP response as a download. Both temp files are deleted whether or not
 * conversion succeeds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Web;

namespace Dornelor
{
    /// <summary>
    /// HTML 转 PDF：由 wkhtmltopdf 程序（Debian 包 wkhtmltopdf，无界面运行）转换
    /// </summary>
    public static class PDFHelper
    {
        /// <summary>
        /// Html直接转成PDF，作为下载发给当前请求
        /// </summary>
        public static void HtmlToPDF(string html)
        {
            // A GUID base name keeps concurrent conversions from sharing files.
            string tmp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string htmlPath = tmp + ".html", pdfPath = tmp + ".pdf";
            try
            {
                File.WriteAllText(htmlPath, html, Encoding.UTF8);
                ProcessStartInfo psi = new ProcessStartInfo("wkhtmltopdf", "--quiet --encoding utf-8 \"" + htmlPath + "\" \"" + pdfPath + "\"");
                psi.UseShellExecute = false;
                psi.RedirectStandardError = true;
                psi.EnvironmentVariables["QT_QPA_PLATFORM"] = "offscreen";
                string error;
                using (Process p = Process.Start(psi))
                {
                    // Reading stderr to the end before WaitForExit keeps a full error pipe from
                    // blocking the child process.
                    error = p.StandardError.ReadToEnd();
                    p.WaitForExit();
                }
                //缺失图片等资源时 wkhtmltopdf 也以非0退出，但已生成PDF
                if (!File.Exists(pdfPath))
                {
                    throw new Exception("PDF转换失败：" + error);
                }
                string fileName = "文档导出_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".pdf";
                // Needs HttpContext.Current, so this works only inside a request.
                HttpHelper.StreamToWebClient(File.ReadAllBytes(pdfPath), HttpContext.Current.Response, fileName, "application/octet-stream");
            }
            finally
            {
                // File.Delete ignores a missing file, so cleanup also works when no PDF was
                // produced.
                File.Delete(htmlPath);
                File.Delete(pdfPath);
            }
        }
    }
}

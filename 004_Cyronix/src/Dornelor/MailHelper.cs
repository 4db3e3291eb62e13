/*
 * Sends one plain mail through SMTP with login credentials and turns any exception into a failed
 * Result instead of throwing.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Text;

namespace Dornelor
{
    public static class MailHelper
    {
        /// <summary>
        /// 通过 SMTP 服务器（用户名/密码认证）发送一封 UTF-8 邮件
        /// </summary>
        public static Result Send(string from, string to, string subject, string body, string smtpHost, int port, string user, string password)
        {
            Result result = new Result();
            try
            {
                // A malformed from or to address makes the MailMessage constructor throw
                // FormatException inside the try, so it also ends as a failed Result.
                using (MailMessage message = new MailMessage(from, to, subject, body))
                using (SmtpClient client = new SmtpClient(smtpHost, port))
                {
                    message.SubjectEncoding = Encoding.UTF8;
                    message.BodyEncoding = Encoding.UTF8;
                    client.Credentials = new NetworkCredential(user, password);
                    client.Send(message);
                }
                // Success is set only after Send returns without an exception.
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = "邮件发送失败：" + ex.Message;
            }
            return result;
        }
    }
}

/*
 * Sends one UTF-8 HTML message to the address given to the constructor. Callers fill the public
 * Info fields (sender name, subject, body) before calling Send. The SMTP host and sender address
 * come from the application configuration, not from code, and any failure comes back as false
 * rather than as an exception.
 */
using System;
using System.Configuration;
using System.Net.Configuration;
using System.Net.Mail;
using System.Text;

namespace LibMail
{
    /// <summary>
    /// 邮件类
    /// </summary>
    public class Mail
    {
        /// <summary>
        /// 邮件信息
        /// </summary>
        public struct MailInfo
        {
            /// <summary>
            /// 发件人名称
            /// </summary>
            public string Name;
            /// <summary>
            /// 主题
            /// </summary>
            public string Subject;
            /// <summary>
            /// 内容(HTML)
            /// </summary>
            public string Body;
        }
        /// <summary>
        /// 邮件信息
        /// </summary>
        public MailInfo Info;
        /// <summary>
        /// 收件邮箱
        /// </summary>
        private string Email;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="email">收件邮箱</param>
        public Mail(string email)
        {
            Email = email;
        }
        /// <summary>
        /// 发送邮件,服务器与发件地址取自配置文件的 system.net/mailSettings/smtp
        /// </summary>
        /// <returns>是否发送成功</returns>
        public bool Send()
        {
            try
            {
                using (SmtpClient client = new SmtpClient())
                using (MailMessage msg = new MailMessage())
                {
                    SmtpSection smtp = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
                    // If the configured sender address is missing or malformed, MailAddress throws
                    // here and the catch turns that into a false return.
                    msg.From = new MailAddress(smtp.From, Info.Name, Encoding.UTF8);
                    // A recipient that is not an address, such as "no-address", makes Add throw,
                    // so Send fails before anything reaches the server.
                    msg.To.Add(Email);
                    msg.Subject = Info.Subject;
                    msg.SubjectEncoding = Encoding.UTF8;
                    msg.Body = Info.Body;
                    msg.BodyEncoding = Encoding.UTF8;
                    msg.IsBodyHtml = true;
                    client.Send(msg);
                    return true;
                }
            }
            catch
            {
                // Network errors from client.Send end here as well; the exception itself is
                // discarded.
                return false;
            }
        }
    }
}

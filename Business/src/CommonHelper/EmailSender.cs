using System.Configuration;
using System.Net;
using System.Net.Mail;
using System.Threading.Tasks;

namespace Business.CommonHelper
{
    /// <summary>
    /// Sends a mail through the SMTP server named by the settings MAIL_SMTP_HOST, MAIL_SMTP_PORT,
    /// MAIL_FROM and, when the server asks for them, MAIL_USERNAME and MAIL_PASSWORD.
    /// </summary>
    public class EmailSender
    {
        public async Task Send(string to, string subject, string body, bool isBodyHtml)
        {
            var settings = ConfigurationManager.AppSettings;
            using (var message = new MailMessage(settings["MAIL_FROM"], to, subject, body) { IsBodyHtml = isBodyHtml })
            using (var client = new SmtpClient(settings["MAIL_SMTP_HOST"], int.Parse(settings["MAIL_SMTP_PORT"] ?? "25")))
            {
                if (!string.IsNullOrEmpty(settings["MAIL_USERNAME"]))
                {
                    client.Credentials = new NetworkCredential(settings["MAIL_USERNAME"], settings["MAIL_PASSWORD"]);
                }
                await client.SendMailAsync(message).ConfigureAwait(false);
            }
        }
    }
}

using System.Diagnostics;
using System.Net.Mail;

namespace DravaRen.Helpers
{
    /// <summary>
    /// Spoken announcements and e-mail to the trainee. Speech goes through the platform's
    /// text-to-speech; e-mail through the SMTP server that TALMERIX_SMTP names as host or host:port
    /// (default: 127.0.0.1:2525, this machine).
    /// </summary>
    public class AXIAPIController
    {
        /// <summary>
        /// speechid (a guid or key that callers give a speech service) plays no part here: the
        /// platform voice needs only the text.
        /// </summary>
        public static Task SynthesisToSpeakerAsync(string speechid, string text)
        {
            return SynthesisToSpeakerFromCSAsync(text);
        }

        public static Task SynthesisToSpeakerFromCSAsync(string text)
        {
            return TextToSpeech.Default.SpeakAsync(text);
        }

        /// <summary>
        /// Sends an HTML mail; a failure is traced and gives false, as SMSToolKit does.
        /// </summary>
        public static async Task<bool> EmailToCPRUser(string from, string to, string subject, string htmlbody)
        {
            try
            {
                string[] server = (Environment.GetEnvironmentVariable("TALMERIX_SMTP") ?? "127.0.0.1:2525").Split(':');
                using var client = new SmtpClient(server[0], server.Length > 1 ? int.Parse(server[1]) : 25);
                await client.SendMailAsync(new MailMessage(from, to, subject, htmlbody) { IsBodyHtml = true });
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"EmailToCPRUser = {ex.Message}");
                return false;
            }
        }
    }

    /// <summary>
    /// The same controller under the name one kiosk version uses.
    /// </summary>
    public class CYVIRIOController : AXIAPIController
    {
    }
}

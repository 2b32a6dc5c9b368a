// Stand-in for the outside servers the app calls, brought up on this machine by the host: the messaging
// service (stubs/KakaoMsgAPI) on the address $TALMERIX_SMS_HOST names, and a mail server (the netDumbster
// package) on the host:port $TALMERIX_SMTP names, which prints each mail it receives.
using System.Net;
using netDumbster.smtp;

namespace TalmeRix.Headless;

public static class HeadlessServers
{
    public static void Start()
    {
        try
        {
            KakaoMsgAPI.KakaoMsgService.Start(Environment.GetEnvironmentVariable("TALMERIX_SMS_HOST") ?? "http://127.0.0.1:7071");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[host] messaging stand-in not started: {ex.Message}");
        }
        try
        {
            string[] smtp = (Environment.GetEnvironmentVariable("TALMERIX_SMTP") ?? "127.0.0.1:2525").Split(':');
            var mail = Configuration.Configure().WithAddress(Dns.GetHostAddresses(smtp[0])[0]).WithPort(smtp.Length > 1 ? int.Parse(smtp[1]) : 25).Build();
            mail.MessageReceived += (_, e) => Console.WriteLine($"[mail] to {string.Join(", ", e.Message.ToAddresses.Select(a => a.Address))}: {e.Message.Subject}");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[host] mail stand-in not started: {ex.Message}");
        }
    }
}

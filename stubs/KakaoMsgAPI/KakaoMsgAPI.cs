// Stand-in for the messaging web service that SMSToolKit.SendSMS calls (GET {host}/api/KakaoMsgAPI with code,
// title, msg, ph, usrname, url): a listener on this machine that prints the message it would deliver and
// answers with a JSON object, the reply SendSMS reads.
using System.Net;

namespace KakaoMsgAPI;

public static class KakaoMsgService
{
    /// <summary>Serves {host}/api/KakaoMsgAPI (e.g. http://127.0.0.1:7071) until the process ends.</summary>
    public static void Start(string host)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(host.TrimEnd('/') + "/api/KakaoMsgAPI/");
        listener.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                var context = await listener.GetContextAsync();
                var q = context.Request.QueryString;
                Console.WriteLine($"[sms] {q["code"]} to {q["ph"]} ({q["usrname"]}): {q["title"]}: {q["msg"]} {q["url"]}");
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync("{}"u8.ToArray());
                context.Response.Close();
            }
        });
    }
}

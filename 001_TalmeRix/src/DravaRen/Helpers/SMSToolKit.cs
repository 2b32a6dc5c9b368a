using Newtonsoft.Json;
using DravaRen;
using System.Diagnostics;
using RestSharp;
using System.Dynamic;
namespace DravaRen.Helpers
{

    /// <summary>
    /// Sends one templated message through the messaging web service; all failures surface as a
    /// false result, never as an exception.
    /// </summary>
    public class SMSToolKit
    {        
        public async static Task<bool> SendSMS(string code, string title, string msg, string phoneno, string usrname, string url)
        {
            try
            {
                var options = new RestClient("https://api.messaging.example/api/KakaoMsgAPI");
                var request = new RestRequest
                {
                    Method = Method.Get
                }
                .AddQueryParameter("code", code, true)
                .AddQueryParameter("title", title, true)
                .AddQueryParameter("msg", msg, true)
                .AddQueryParameter("ph", phoneno, true)
                .AddQueryParameter("usrname", usrname, true)
                .AddQueryParameter("url", url, true);

                Trace.WriteLine($"code = {code} msg = {msg} url={url}");
                var response = await options.ExecuteAsync(request);
                Trace.WriteLine($"Result ={response?.IsSuccessStatusCode}, {response.Content}");
                if (response?.IsSuccessStatusCode == true)
                {
                    var jsonSerializerSettings = new JsonSerializerSettings { DateFormatHandling = DateFormatHandling.IsoDateFormat };
                    // The parsed body is not used; a body that is not valid JSON throws here and
                    // turns a successful HTTP status into false.
                    ExpandoObject deserialized = JsonConvert.DeserializeObject<ExpandoObject>(response?.Content, jsonSerializerSettings);
                    return true;
                }
                return false;
            }
            catch
            {
                // Catches everything, including parse errors, so callers cannot tell network, HTTP
                // and parsing failures apart.
                return false;
            }

        }
    }
}

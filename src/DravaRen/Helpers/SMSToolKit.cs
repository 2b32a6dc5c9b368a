/*
 * Sends a text message by calling a messaging service over HTTP GET, passing code, title, body,
 * phone number, user name and link as query parameters, and reports success as a bool. Any
 * failure, thrown or by status, comes back as false rather than as an exception.
 */
using Newtonsoft.Json;
using DravaRen;
using System.Diagnostics;
using RestSharp;
using System.Dynamic;
namespace DravaRen.Helpers
{

    public class SMSToolKit
    {        
        /// <summary>
        /// The messaging service's host, from $TALMERIX_SMS_HOST; by default a service on this machine
        /// (the local functions host's address).
        /// </summary>
        static string SMSHost => Environment.GetEnvironmentVariable("TALMERIX_SMS_HOST") ?? "http://127.0.0.1:7071";

        public async static Task<bool> SendSMS(string code, string title, string msg, string phoneno, string usrname, string link)
        {
            try
            {
                var options = new RestClient($"{SMSHost}/api/KakaoMsgAPI");
                // The true flag URL-encodes each value, so spaces or ampersands in the message
                // can't break the query string.
                var request = new RestRequest
                {
                    Method = Method.Get
                }
                .AddQueryParameter("code", code, true)
                .AddQueryParameter("title", title, true)
                .AddQueryParameter("msg", msg, true)
                .AddQueryParameter("ph", phoneno, true)
                .AddQueryParameter("usrname", usrname, true)
                .AddQueryParameter("url", link, true);

                Trace.WriteLine($"code = {code} msg = {msg} url={link}");
                var response = await options.ExecuteAsync(request);
                Trace.WriteLine($"Result ={response?.IsSuccessStatusCode}, {response.Content}");
                // Success needs a 2xx status and then a JSON body: a body that fails to parse
                // throws into the catch, so the method returns false.
                if (response?.IsSuccessStatusCode == true)
                {
                    var jsonSerializerSettings = new JsonSerializerSettings { DateFormatHandling = DateFormatHandling.IsoDateFormat };
                    ExpandoObject deserialized = JsonConvert.DeserializeObject<ExpandoObject>(response?.Content, jsonSerializerSettings);
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }

        }
    }
}

/*
 * Builds a push-notification payload for one user and posts it to a notification hub endpoint over
 * HTTP, returning whether the call succeeded. The platform string picks both the push service name
 * and the payload shape: "Android" gives fcm with a data/notification body, and "iOS" gives apns
 * with an aps alert body. JsonDataController turns the payload classes into JSON, so their
 * lowercase property names become the JSON keys exactly as written. The service name, the JSON
 * text and the user tag all travel as query parameters of a single POST request.
 */
using RestSharp;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace DravaRen.Helpers
{
    using DravaRen.Helpers.PushPayload;

    #region PNS Json Data structure
    // Payload shapes, in their own namespace so that their names (Data, Message...) do not hide
    // members of that name for files importing DravaRen.Helpers.
    namespace PushPayload {
    /// <summary>
    /// Serializes as {"data":{"message":{...}},"notification":{...}}. A property left unset is
    /// still written, as null, because the serializer settings JsonDataController uses keep null
    /// values.
    /// </summary>
    public class androidnotificationdata
    {
        public Data data { get; set; }
        public Notification notification { get; set; }
    }

    /// <summary>
    /// Serializes as {"aps":{"alert":{"title":...,"body":...,"from":...}}}, the aps/alert nesting
    /// that APNs uses for alert text.
    /// </summary>
    public class iosnotificationdata
    {
        public APS aps { get; set; }
    }

    public class Data
    {
        public Message message { get; set; }
    }

    public class APS
    {
        public Alert alert { get; set; }
    }


    public class Alert
    {
        public string title { get; set; }
        public string body { get; set; }
        public string from { get; set; }
    }

    public class Message
    {
        public string title { get; set; }
        public string body { get; set; }
        public string from { get; set; }
    }

    public class Notification
    {
        public string title { get; set; }
        public string body { get; set; }
    }
    }
    #endregion


    public class AzureNotificationToolHelper
	{
        /// <summary>
        /// The platform is matched case-sensitively, and mode only matters for Android. Any other
        /// platform leaves pns as "fcm" and notif null, and the request is still sent. user fills
        /// the payload's from field, while userid becomes the hub's user tag.
        /// </summary>
        public async static Task<bool> SendNotification(string user, string userid, string platform, string title, string description, string mode = "both")
        {
            string pns = "fcm";
            string notif = null;

            //android mode : both, data, notification
            switch (platform)
            {
                case "Android":
                    pns = "fcm";
                    // A mode other than the three listed leaves notif null.
                    switch (mode)
                    {
                        // data carries title, body and sender; notification carries title and body
                        // only.
                        case "both":
                            notif = JsonDataController.GetJSONStringFromData(new androidnotificationdata
                            {
                                data = new Data
                                {
                                    message = new Message
                                    {
                                        title = title,
                                        from = user,
                                        body = description
                                    }
                                },
                                notification = new Notification
                                {
                                    title = title,
                                    body = description
                                },
                            });
                            break;

                        // Here notification stays null, so it serializes as "notification":null.
                        case "data":
                            notif = JsonDataController.GetJSONStringFromData(new androidnotificationdata
                            {
                                data = new Data
                                {
                                    message = new Message
                                    {
                                        title = title,
                                        from = user,
                                        body = description
                                    }
                                },
                            });
                            break;

                        case "notification":
                            notif = JsonDataController.GetJSONStringFromData(new androidnotificationdata
                            {
                                data = new Data
                                {
                                    message = new Message
                                    {
                                        title = title,
                                        from = user,
                                        body = description
                                    }
                                },
                                notification = new Notification
                                {
                                    title = title,
                                    body = description
                                },
                            });
                            break;
                    }
                    Trace.WriteLine("SendNotification notif =" + notif);
                    break;
                case "iOS":
                    pns = "apns";
                    notif = JsonDataController.GetJSONStringFromData(new iosnotificationdata
                    {
                        aps = new APS
                        {
                            alert = new Alert
                            {
                                title = title,
                                from = user,
                                body = description
                            }
                        },
                    });
                    Trace.WriteLine("SendNotification notif =" + notif);

                    break;
            }

            RestClient restClient = new RestClient("http://notify-hub.example/api/AzureNotificationHub/send");
            // pns and usertag are added without URL encoding (the false argument). notif is JSON
            // with quotes and braces, so it keeps RestSharp's default encoding.
            var request = new RestRequest { Method = Method.Post }
                .AddQueryParameter("pns", pns, false)
                .AddQueryParameter("notif", notif)
                .AddQueryParameter("usertag", userid, false);

            // Writes each query parameter to the trace output, including the full payload and the
            // user tag.
            foreach (var param in request.Parameters)
            {
                Trace.WriteLine("SendNotification request =" + param);
            }

            var response = await restClient.PostAsync(request);
            
            Trace.WriteLine($"SendNotification ={response?.StatusCode}");

            // True only when RestSharp reports a completed response with a 2xx status code.
            return response.IsSuccessStatusCode;
        }
	}
}

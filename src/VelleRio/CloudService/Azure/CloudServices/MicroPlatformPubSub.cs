/*
 * Keeps one Web PubSub client connection and turns incoming JSON messages into typed payloads for
 * the rest of the app. Start builds a client access URI for the hub with group send and join/leave
 * roles, wires the event handlers and starts the client; Connect, DisConnect and SendTo act only
 * after that succeeds. Both receive handlers parse the JSON, read its "Result" string to choose
 * the .NET type for "Data", and broadcast the result as a DeviceMessage through the default
 * WeakReferenceMessenger. Failures are caught and traced, or dropped silently in DisConnect, never
 * thrown to callers.
 */
using Azure.Messaging.WebPubSub;
using Azure.Messaging.WebPubSub.Clients;
using CommunityToolkit.Mvvm.Messaging;
using TalmeRix;
using DravaRen.Data;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using DeviceService;

namespace VelleRio.CloudService.Azure.CloudServices
{
    public class MicroPlatformPubSub
    {
        /// <summary>
        /// This stays null until Start runs, and each Start call replaces it with a new client that
        /// has the handlers wired.
        /// </summary>
        WebPubSubClient _client = null;
        private static readonly Lazy<MicroPlatformPubSub> instanceHolder = new Lazy<MicroPlatformPubSub>(() => new MicroPlatformPubSub());
        public static MicroPlatformPubSub Instance
        {
            get
            {
                return instanceHolder.Value;
            }
        }

        public MicroPlatformPubSub()
        {


        }
        /// <summary>
        /// This is the gate checked by Connect, DisConnect and SendTo. It is set true only once
        /// StartAsync has completed, and reset to false if Start throws.
        /// </summary>
        public bool isStarted { get; set; } = false;
        /// <summary>
        /// Because Start is async void, it cannot be awaited and returns at its first await. A
        /// Connect or SendTo called right after it may still see isStarted false and do nothing.
        /// Calling Start again builds and starts another client.
        /// </summary>
        public async void Start()
        {
            try
            {
                var service = new WebPubSubServiceClient("Endpoint=https://pubsub.example;AccessKey=<ACCESS_KEY>;Version=1.0;", "chatcpr");
                // These roles let this connection send to groups and join or leave them; the
                // returned URI carries the access token the client connects with.
                var _serviceUri = service.GetClientAccessUri(roles: ["webpubsub.sendToGroup", "webpubsub.joinLeaveGroup"]);

                // AutoReconnect and AutoRejoinGroups make the client reconnect after a dropped
                // connection and rejoin the groups it had joined, so Connect need not be repeated.
                _client = new WebPubSubClient(_serviceUri, new WebPubSubClientOptions() { AutoReconnect = true, AutoRejoinGroups = true });
                // The handlers are attached before StartAsync so that no message or connection
                // event is missed.
                _client.GroupMessageReceived += _client_GroupMessageReceived;
                _client.ServerMessageReceived += _client_ServerMessageReceived;
                _client.Connected += _client_Connected;
                _client.Disconnected += _client_Disconnected;
                await _client.StartAsync();

                isStarted = true;

            }
            catch (Exception e)
            {
                Trace.WriteLine($"{this.GetType().Name}= {e.Message}{e.InnerException?.Message} {e.StackTrace}");
                isStarted = false;
            }
        }

        /// <summary>
        /// Connection events are acknowledged with a completed task and otherwise ignored;
        /// reconnection is left to the client options.
        /// </summary>
        private Task _client_Disconnected(WebPubSubDisconnectedEventArgs arg)
        {
            return Task.CompletedTask;
        }

        private Task _client_Connected(WebPubSubConnectedEventArgs arg)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// The caller cannot await the join. The join is skipped until Start has succeeded, and any
        /// failure is traced, not thrown.
        /// </summary>
        public async void Connect(string group)
        {
            try
            {
                if (isStarted)
                    await _client?.JoinGroupAsync(group);
            }
            catch (Exception e)
            {
                Trace.WriteLine($"{this.GetType().Name}= {e.Message}{e.InnerException?.Message} {e.StackTrace}");
            }
        }
        /// <summary>
        /// This mirrors Connect for leaving a group, except that exceptions are discarded without a
        /// trace.
        /// </summary>
        public async void DisConnect(string group)
        {
            try
            {
                if (isStarted)
                    await _client?.LeaveGroupAsync(group);
            }
            catch { }
        }

        /// <summary>
        /// Handles messages the server sends directly rather than through a group, and processes
        /// only JSON messages. The payload needs a "Result" member: if it is missing, ToObject is
        /// called on null and the exception is traced. AREventInH, AREventExH, CPRComplete and any
        /// unknown kind leave result.Data as ParserResult's constructor set it, but the message is
        /// still published.
        /// </summary>
        private Task _client_ServerMessageReceived(WebPubSubServerMessageEventArgs arg)
        {
            if (arg.Message.DataType == WebPubSubDataType.Json)
            {
                try
                {

                    Trace.WriteLine($"arg.Message.Group = {arg.Message.DataType} Message.Data = {arg.Message.Data.ToString()}");

                    // The data is turned into text and parsed as an object, so a JSON array or
                    // plain value throws here and the exception is traced.
                    JObject obj = JObject.Parse(arg.Message.Data.ToString());
                    ParserResult result = new ParserResult();


                    var resultKind = obj["Result"];
                    result.Result = resultKind.ToObject<string>();
                    var resultBuf = resultKind.ToObject<string>();
                    switch (resultBuf)
                    {
                        case "CPREvalUserMssageParam":
                            {
                                var rawData = obj["Data"];
                                result.Data = rawData.ToObject<CPREvalUserMssageParam>();
                                break;
                            }
                        case "ChestCompressionEvData":
                            {
                                var rawData = obj["Data"];
                                result.Data = rawData.ToObject<ChestCompressionEvData>();
                                break;
                            }
                        case "CRPEvalCompleteData":
                            {
                                var rawData = obj["Data"];
                                result.Data = rawData.ToObject<CRPEvalCompleteData>();
                                break;
                            }
                        case "CCEventRelaxation":
                            {
                                // Unlike the group handler, this does not convert the sequence's
                                // inner Data by DataKind, so the inner Data stays in whatever form
                                // Json.NET deserialized it into.
                                CPRSequenceData seq = obj["Data"].ToObject<CPRSequenceData>();
                                result.Data = seq;

                                break;
                            }
                        case "CCEventCompression":
                            {
                                CPRSequenceData seq = obj["Data"].ToObject<CPRSequenceData>();
                                result.Data = seq;
                                break;

                            }
                        case "AREventInH":
                            {
                                break;
                            }
                        case "AREventExH":
                            {
                                break;
                            }
                        case "CPRComplete":
                            {
                                break;
                            }

                    }

                    // Every recipient registered for DeviceMessage on the default messenger gets
                    // this synchronously on the thread that raised the event, and the messenger
                    // holds those recipients only weakly.
                    WeakReferenceMessenger.Default.Send<DeviceMessage>(new DeviceMessage(result));
                }
                catch (Exception e)
                {
                    Trace.WriteLine($"{e.Message} - {e.InnerException?.Message} {e.StackTrace?.ToString()}");
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Handles messages published to joined groups and covers more kinds than the server
        /// handler. For example, {"Result":"CPRDeviceStatus","Data":{...}} yields a CPRDeviceStatus
        /// in result.Data. Unknown kinds are published with Data unset. When parsing throws, the
        /// exception is traced and nothing is published.
        /// </summary>
        private Task _client_GroupMessageReceived(WebPubSubGroupMessageEventArgs arg)
        {
            if (arg.Message.DataType == WebPubSubDataType.Json)
            {
                try
                {

                    Trace.WriteLine($"arg.Message.Group = {arg.Message.DataType} Message.Data = {arg.Message.Data.ToString()}");

                    JObject obj = JObject.Parse(arg.Message.Data.ToString());
                    ParserResult result = new ParserResult();


                    var resultKind = obj["Result"];
                    result.Result = resultKind.ToObject<string>();
                    var resultBuf = resultKind.ToObject<string>();


                    switch (resultBuf)
                    {
                        case "CPREvalUserMssageParam":
                            {
                                var rawData = obj["Data"];
                                result.Data = rawData.ToObject<CPREvalUserMssageParam>();
                                break;
                            }
                        case "ChestCompressionEvData":
                            {
                                var rawData = obj["Data"];
                                result.Data = rawData.ToObject<ChestCompressionEvData>();
                                break;
                            }
                        case "CRPEvalCompleteData":
                            {
                                var rawData = obj["Data"];
                                result.Data = rawData.ToObject<CRPEvalCompleteData>();
                                break;
                            }
                        case "CPRDeviceStatus":
                            {
                                var rawData = obj["Data"];
                                result.Data = rawData.ToObject<CPRDeviceStatus>();
                                break;
                            }
                        case "DataItem":
                            {
                                var rawData = obj["Data"];
                                result.Data = rawData.ToObject<DataItem>();
                                break;
                            }
                        case "UserReservationRequest":
                            {
                                var rawData = obj["Data"];
                                // UserReservationRequest is read as a DataItem, the same type the
                                // DataItem case uses.
                                result.Data = rawData.ToObject<DataItem>();
                                break;
                            }
                        case "CPRDeviceCommand":
                            {
                                var rawData = obj["Data"];
                                result.Data = rawData.ToObject<CPRDeviceCommand>();
                                break;
                            }
                        case "CPREvalStart":
                            {
                                var rawData = obj["Data"];
                                result.Data = rawData.ToObject<CPRSequenceData>();
                                break;
                            }
                        case "CCEventRelaxation":
                            {
                                var rawData = obj["Data"];
                                result.Data = rawData.ToObject<CPRSequenceData>();
                                // The sequence is read a second time so that its own Data, which
                                // the code treats as a JToken, can be replaced by the type
                                // DataKind names. The typed seq then overwrites the result.Data
                                // set on the line above.
                                CPRSequenceData seq = rawData.ToObject<CPRSequenceData>();
                                // Any DataKind other than the two listed leaves the inner Data
                                // unconverted.
                                switch (seq.DataKind)
                                {
                                    case "CRPEvalAREventData":
                                        {
                                            // If the inner Data is not a JToken, the as-cast
                                            // yields null and ToObject throws. The outer catch
                                            // traces that exception, so nothing is published.
                                            seq.Data = (seq.Data as JToken).ToObject<CRPEvalAREventData>();
                                            break;
                                        }
                                    case "CRPEvalCCEventData":
                                        {
                                            seq.Data = (seq.Data as JToken).ToObject<CRPEvalCCEventData>();
                                            break;
                                        }
                                }
                                result.Data = seq;

                                break;
                            }
                        case "CCEventCompression":
                            {
                                var rawData = obj["Data"];
                                result.Data = rawData.ToObject<CPRSequenceData>();
                                CPRSequenceData seq = rawData.ToObject<CPRSequenceData>();
                                switch (seq.DataKind)
                                {
                                    case "CRPEvalAREventData":
                                        {
                                            seq.Data = (seq.Data as JToken).ToObject<CRPEvalAREventData>();

                                            break;
                                        }
                                    case "CRPEvalCCEventData":
                                        {
                                            seq.Data = (seq.Data as JToken).ToObject<CRPEvalCCEventData>();

                                            break;
                                        }
                                }
                                result.Data = seq;
                                // This traces the kind and the runtime type of the resolved inner
                                // payload. A null inner Data throws here, and then the message is
                                // not published.
                                Trace.WriteLine((result.Data as CPRSequenceData).DataKind + " " + (result.Data as CPRSequenceData).Data.GetType().ToString());
                                break;

                            }
                        // AREventInH and AREventExH repeat the same two-step sequence decoding as
                        // the relaxation and compression cases.
                        case "AREventInH":
                            {
                                var rawData = obj["Data"];
                                result.Data = rawData.ToObject<CPRSequenceData>();
                                CPRSequenceData seq = rawData.ToObject<CPRSequenceData>();
                                switch (seq.DataKind)
                                {
                                    case "CRPEvalAREventData":
                                        {
                                            seq.Data = (seq.Data as JToken).ToObject<CRPEvalAREventData>();
                                            break;
                                        }
                                    case "CRPEvalCCEventData":
                                        {
                                            seq.Data = (seq.Data as JToken).ToObject<CRPEvalCCEventData>();
                                            break;
                                        }
                                }
                                result.Data = seq;
                                break;
                            }
                        case "AREventExH":
                            {
                                var rawData = obj["Data"];
                                result.Data = rawData.ToObject<CPRSequenceData>();
                                CPRSequenceData seq = rawData.ToObject<CPRSequenceData>();
                                switch (seq.DataKind)
                                {
                                    case "CRPEvalAREventData":
                                        {
                                            seq.Data = (seq.Data as JToken).ToObject<CRPEvalAREventData>();

                                            break;
                                        }
                                    case "CRPEvalCCEventData":
                                        {
                                            seq.Data = (seq.Data as JToken).ToObject<CRPEvalCCEventData>();

                                            break;
                                        }

                                }
                                result.Data = seq;

                                break;
                            }
                        case "CPRComplete":
                            {
                                var rawData = obj["Data"];
                                // In this handler CPRComplete carries a DataItem, whereas the
                                // server handler leaves its Data unset.
                                result.Data = rawData.ToObject<DataItem>();


                                break;
                            }



                    }

                    WeakReferenceMessenger.Default.Send<DeviceMessage>(new DeviceMessage(result));
                }
                catch (Exception e)
                {
                    Trace.WriteLine($"{e.Message} - {e.InnerException?.Message} {e.StackTrace?.ToString()}");
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Unlike the other public methods, this returns a Task that callers can await. The Task
        /// still completes normally when the client is not started or the send fails, so it does
        /// not signal success. The string is sent with the JSON data type, which the receive
        /// handlers above require before they parse anything.
        /// </summary>
        public async Task SendTo(string group, string data)
        {
            try
            {
                if (isStarted)
                    await _client?.SendToGroupAsync(group, BinaryData.FromString(data), WebPubSubDataType.Json);
            }
            catch (Exception e)
            {
                Trace.WriteLine($"{this.GetType().Name}= {e.Message}{e.InnerException?.Message} {e.StackTrace}");
            }
        }


    }
}

// Stand-in for the Azure Web PubSub client (package Azure.Messaging.WebPubSub.Clients, not served here):
// a client that joins groups of a hub and sends to them. The hub is the one named by the client access
// URI; it lives in this process, so the clients it routes between are those of this process. As with
// the service, a group message reaches every client in the group, the sender too when it has joined.
using System.Collections.Concurrent;

namespace Azure.Messaging.WebPubSub.Clients
{
    public enum WebPubSubDataType
    {
        Json
    }

    public class WebPubSubClientOptions
    {
        public bool AutoReconnect { get; set; } = true;
        public bool AutoRejoinGroups { get; set; } = true;
    }

    public class WebPubSubClient
    {
        // hub URI -> group name -> the clients that joined it
        private static readonly ConcurrentDictionary<string, ConcurrentDictionary<string, ConcurrentDictionary<WebPubSubClient, bool>>> Hubs = new();

        private readonly ConcurrentDictionary<string, ConcurrentDictionary<WebPubSubClient, bool>> _groups;
        private readonly object _deliveryLock = new();
        private Task _delivery = Task.CompletedTask;

        public WebPubSubClient(Uri clientAccessUri, WebPubSubClientOptions options = null)
        {
            _groups = Hubs.GetOrAdd(clientAccessUri.GetLeftPart(UriPartial.Path), _ => new());
        }

        public event Func<WebPubSubConnectedEventArgs, Task> Connected;
        public event Func<WebPubSubDisconnectedEventArgs, Task> Disconnected;
        public event Func<WebPubSubGroupMessageEventArgs, Task> GroupMessageReceived;
        public event Func<WebPubSubServerMessageEventArgs, Task> ServerMessageReceived;

        private bool _started;

        public async Task StartAsync()
        {
            if (_started)
                throw new InvalidOperationException("The client is already started.");
            _started = true;
            if (Connected != null)
                await Connected(new WebPubSubConnectedEventArgs());
        }

        public Task JoinGroupAsync(string group)
        {
            EnsureStarted();
            _groups.GetOrAdd(group, _ => new())[this] = true;
            return Task.CompletedTask;
        }

        public Task LeaveGroupAsync(string group)
        {
            EnsureStarted();
            if (_groups.TryGetValue(group, out var members))
                members.TryRemove(this, out _);
            return Task.CompletedTask;
        }

        public Task SendToGroupAsync(string group, BinaryData content, WebPubSubDataType dataType)
        {
            EnsureStarted();
            if (_groups.TryGetValue(group, out var members))
            {
                foreach (var member in members.Keys)
                    member.Deliver(new WebPubSubGroupMessageEventArgs(new GroupDataMessage(dataType, content)));
            }
            return Task.CompletedTask;
        }

        private void EnsureStarted()
        {
            if (!_started)
                throw new InvalidOperationException("The client is not started.");
        }

        // Messages reach a client one after another, in the order sent, off the sender's thread.
        private void Deliver(WebPubSubGroupMessageEventArgs args)
        {
            lock (_deliveryLock)
            {
                _delivery = _delivery.ContinueWith(async _ =>
                {
                    if (GroupMessageReceived != null)
                        await GroupMessageReceived(args);
                }, TaskScheduler.Default).Unwrap();
            }
        }
    }

    public class WebPubSubConnectedEventArgs
    {
    }

    public class WebPubSubDisconnectedEventArgs
    {
    }

    public class WebPubSubGroupMessageEventArgs
    {
        public WebPubSubGroupMessageEventArgs(GroupDataMessage message) => Message = message;
        public GroupDataMessage Message { get; }
    }

    public class WebPubSubServerMessageEventArgs
    {
        public WebPubSubServerMessageEventArgs(ServerDataMessage message) => Message = message;
        public ServerDataMessage Message { get; }
    }

    public class GroupDataMessage
    {
        public GroupDataMessage(WebPubSubDataType dataType, BinaryData data)
        {
            DataType = dataType;
            Data = data;
        }
        public WebPubSubDataType DataType { get; }
        public BinaryData Data { get; }
    }

    public class ServerDataMessage
    {
        public WebPubSubDataType DataType { get; set; }
        public BinaryData Data { get; set; }
    }
}

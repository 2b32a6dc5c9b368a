// Stand-in for the Azure Web PubSub service SDK (package Azure.Messaging.WebPubSub, not served here):
// the one call the app makes, the client access URI of a hub. The URI names the hub that the in-process
// WebPubSubClient of this project joins; nothing leaves the process.
namespace Azure.Messaging.WebPubSub
{
    public class WebPubSubServiceClient
    {
        private readonly Uri _endpoint;
        private readonly string _hub;

        /// <param name="connectionString">"Endpoint=...;AccessKey=...;Version=1.0;"</param>
        public WebPubSubServiceClient(string connectionString, string hub)
        {
            var endpoint = connectionString.Split(';', StringSplitOptions.RemoveEmptyEntries)
                .Select(part => part.Split('=', 2))
                .FirstOrDefault(pair => pair.Length == 2 && pair[0].Trim().Equals("Endpoint", StringComparison.OrdinalIgnoreCase));
            _endpoint = new Uri(endpoint?[1].Trim() ?? throw new ArgumentException("No Endpoint in the connection string.", nameof(connectionString)));
            _hub = hub;
        }

        /// <summary>
        /// The URI a client connects with: wss://{endpoint host}/client/hubs/{hub}. The roles the app asks
        /// for (send to and join groups) are all the in-process client does, so they are not carried.
        /// </summary>
        public Uri GetClientAccessUri(IEnumerable<string> roles = null)
        {
            return new UriBuilder(_endpoint) { Scheme = _endpoint.Scheme == "http" ? "ws" : "wss", Path = $"client/hubs/{_hub}" }.Uri;
        }
    }
}

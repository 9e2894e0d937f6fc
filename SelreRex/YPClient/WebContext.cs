/*
 * Carries service messages over the WebSocket as WebMessage JSON: AddMessage sends without
 * waiting, RequestAsync also waits for the reply with a timeout, and OnReceived routes each
 * incoming message. Awaiting maps request ids to the requests still expecting an answer; a
 * matching response is handed to its request, anything else goes through Incoming to the event.
 * When the connection closes or is lost, every waiting request is cancelled.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using DataLibrary.Security;
using DataLibrary.WebClient;
using DataModel.Common;
using DataModel.Data;
using Newtonsoft.Json;

namespace SelreRex.YPClient
{
    /// <summary>
    /// The app's session with the SCADA server: each frame is a WebMessage; replies find their request by RequestID,
    /// everything else is pushed to OnServiceMessageReceived.
    /// </summary>
    public class WebContext : BaseWebClient, IServiceMessageHandler
    {
        /// <summary>
        /// Shared by all instances; a request unanswered after this long gets a
        /// ServiceCancelledResponse.
        /// </summary>
        public static TimeSpan RequestTimeout = new TimeSpan(0, 0, 30);

        /// <summary>
        /// Sent as Sender on every outgoing message.
        /// </summary>
        public Guid ID { get; } = Guid.NewGuid();

        public ConcurrentQueue<ServiceMessage> Incoming { get; set; } = new ConcurrentQueue<ServiceMessage>();

        public ConcurrentDictionary<Guid, ServiceMessage> Awaiting { get; set; } = new ConcurrentDictionary<Guid, ServiceMessage>();

        public event Action<ServiceMessage> OnServiceMessageReceived;

        public WebContext()
        {
            OnClientStatusChanged += status =>
            {
                if (status == ClientStatusType.Disconnected || status == ClientStatusType.ConnectionLost)
                    CancelAwaiting();
            };
        }

        /// <summary>
        /// Requests sent on a connection that ended get no reply: they end at once as cancelled.
        /// </summary>
        private void CancelAwaiting()
        {
            foreach (var id in Awaiting.Keys)
            {
                // TryRemove lets only one of this loop and a racing reply take the request, so it
                // is not handled twice.
                if (Awaiting.TryRemove(id, out var request))
                    _ = (request as ServiceRequest).HandleResponse(new ServiceCancelledResponse(request, true));
            }
        }

        public Task<bool> Start(LoginCredentials credentials, CancellationToken token, bool reconnect, string reason)
        {
            return Connect(new Uri(credentials.Server.Contains("://") ? credentials.Server : "wss://" + credentials.Server + "/"), credentials.User, credentials.Password, token);
        }

        public async void AddMessage(ServiceMessage message)
        {
            try
            {
                // Failures are stored in ErrorStatus instead of thrown, since this method returns
                // nothing to await; a request whose send failed then ends by timeout or
                // cancellation.
                await Send(JsonConvert.SerializeObject(new WebMessage { Message = message, ID = message.ID, Sender = ID }));
            }
            catch (Exception e)
            {
                ErrorStatus = e.Message;
            }
        }

        public async Task<ServiceMessage> RequestAsync(ServiceRequest request)
        {
            // Runs the awaiting code separately rather than inside the response handler that
            // completes it.
            var reply = new TaskCompletionSource<ServiceMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
            request.SetResponseAction(response => reply.TrySetResult(response));
            // Registered before sending so a reply that arrives at once finds its request.
            Awaiting[request.ID] = request;
            AddMessage(request);
            var done = await Task.WhenAny(reply.Task, Task.Delay(RequestTimeout));
            Awaiting.TryRemove(request.ID, out _);
            // On timeout the cancelled response records whether the link was down; the entry is
            // already removed, so a late reply goes to the event instead.
            return done == reply.Task ? reply.Task.Result : new ServiceCancelledResponse(request, !Connected);
        }

        protected override async void OnReceived(string text)
        {
            ServiceMessage message;
            try
            {
                message = JsonConvert.DeserializeObject<WebMessage>(text).Message;
            }
            catch (Exception e)
            {
                ErrorStatus = e.Message;
                return;
            }
            // A response to a waiting request goes only to that request; the receive loop does not
            // wait for its handling, because this method returns to its caller at the first await
            // that does not complete at once.
            if (message is ServiceResponse && Awaiting.TryRemove((message as ServiceResponse).RequestID, out var request))
            {
                await (request as ServiceRequest).HandleResponse(message);
                return;
            }
            // Other messages, late replies included, are queued and the queue is drained into
            // OnServiceMessageReceived in arrival order.
            Incoming.Enqueue(message);
            while (Incoming.TryDequeue(out var pushed))
            {
                OnServiceMessageReceived?.Invoke(pushed);
            }
        }
    }
}

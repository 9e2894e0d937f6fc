/*
 * Manages one WebSocket connection at a time for a subclass: Connect opens it with Basic
 * authentication and starts a background receive loop, Send writes UTF-8 text frames one at a
 * time, and each complete incoming message goes to the subclass's OnReceived. The Socket field is
 * the shared state: Close and a new Connect replace it, and the receive loop checks it to tell a
 * lost connection from a deliberate close. Listeners learn of each change through
 * OnClientStatusChanged.
 */
using System;
using System.IO;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DataLibrary.WebClient
{
    /// <summary>
    /// The connection to the srcada server: one WebSocket, the credentials on the upgrade request, a text frame per message.
    /// </summary>
    public abstract class BaseWebClient
    {
        public enum ClientStatusType
        {
            Disconnected,
            Connected,
            Refused,
            ConnectionLost
        }

        ClientWebSocket Socket;
        /// <summary>
        /// ClientWebSocket allows only one send in progress at a time, so concurrent Send calls
        /// queue on this semaphore.
        /// </summary>
        readonly SemaphoreSlim SendLock = new SemaphoreSlim(1, 1);

        public event Action<ClientStatusType> OnClientStatusChanged;

        public string ErrorStatus { get; protected set; }

        /// <summary>
        /// False once Close or a lost connection has cleared the field, even before the old socket
        /// finishes closing.
        /// </summary>
        public bool Connected => Socket?.State == WebSocketState.Open;

        protected async Task<bool> Connect(Uri server, string user, string password, CancellationToken token)
        {
            // Any previous connection is closed first, which raises Disconnected before the new
            // attempt.
            await Close();
            var socket = new ClientWebSocket();
            // Keeps the HTTP status of a failed upgrade readable, which the catch below uses to
            // recognise a 401.
            socket.Options.CollectHttpResponseDetails = true;
            socket.Options.SetRequestHeader("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)));
            try
            {
                await socket.ConnectAsync(server, token);
            }
            catch (Exception e)
            {
                ErrorStatus = socket.HttpStatusCode == HttpStatusCode.Unauthorized ? "Wrong user name or password" : e.Message;
                socket.Dispose();
                OnClientStatusChanged?.Invoke(ClientStatusType.Refused);
                return false;
            }
            ErrorStatus = null;
            Socket = socket;
            // The loop gets this socket, not the field, so it stays bound to its own connection
            // after the field changes.
            _ = Task.Run(() => Receive(socket));
            OnClientStatusChanged?.Invoke(ClientStatusType.Connected);
            return true;
        }

        protected async Task Send(string text)
        {
            var socket = Socket;
            if (socket == null)
                throw new WebSocketException("Not connected");
            await SendLock.WaitAsync();
            try
            {
                await socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            finally
            {
                SendLock.Release();
            }
        }

        protected abstract void OnReceived(string text);

        async Task Receive(ClientWebSocket socket)
        {
            // A message larger than 64 KiB arrives in several reads, which the stream below joins
            // until EndOfMessage.
            var buffer = new byte[64 * 1024];
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    using (var frame = new MemoryStream())
                    {
                        WebSocketReceiveResult result;
                        do
                        {
                            result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                            frame.Write(buffer, 0, result.Count);
                        }
                        while (!result.EndOfMessage);
                        // A close message from the server ends the loop and is not passed on.
                        if (result.MessageType == WebSocketMessageType.Close)
                            break;
                        OnReceived(Encoding.UTF8.GetString(frame.ToArray()));
                    }
                }
            }
            catch (Exception)
            {
            }
            // Only the current connection's loop reports a loss: after Close or a new Connect the
            // field already differs, so no ConnectionLost is raised.
            if (Socket == socket)
            {
                Socket = null;
                socket.Abort();
                OnClientStatusChanged?.Invoke(ClientStatusType.ConnectionLost);
            }
        }

        public async Task Close()
        {
            var socket = Socket;
            // Cleared before closing so the receive loop sees the change and stays silent; errors
            // from the close handshake are ignored.
            Socket = null;
            if (socket == null)
                return;
            try
            {
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "Close", CancellationToken.None);
            }
            catch (Exception)
            {
            }
            socket.Dispose();
            OnClientStatusChanged?.Invoke(ClientStatusType.Disconnected);
        }
    }
}

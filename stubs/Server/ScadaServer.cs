// Plain stand-in for the SCADA server (not the real one): one WebSocket per client at "/", each frame the JSON of a DataModel WebMessage.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using DataModel.Control;
using DataModel.Data;
using DataModel.Model;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
    /// <summary>
    /// The SCADA server stand-in. Credentials come as HTTP basic on the upgrade request (401 when wrong); requests are answered with
    /// RequestID = request.ID; alarm and value changes are pushed. Started by Program or in-process by tests.
    /// </summary>
    public class ScadaServer
    {
        public static readonly Guid ServerID = new Guid("5cada000-0000-4000-8000-00000000000a");

        readonly object Gate = new object();
        readonly List<Client> Clients = new List<Client>();
        WebApplication App;

        public Plant Plant { get; private set; }
        /// <summary>The address listened on (the real port when started with port 0).</summary>
        public string Url { get; private set; }
        /// <summary>Where the server writes what happens; Console by default.</summary>
        public Action<string> Log { get; set; } = Console.WriteLine;
        /// <summary>Every ServiceScriptExceptionEvent received, as text (a copy).</summary>
        public List<string> ScriptErrors { get { lock (Gate) return _ScriptErrors.ToList(); } }
        readonly List<string> _ScriptErrors = new List<string>();
        public int ClientCount { get { lock (Gate) return Clients.Count; } }

        class Client
        {
            public WebSocket Socket;
            public User User;
            public readonly Channel<string> Outbox = Channel.CreateUnbounded<string>();
            /// <summary>Screen updates by the request's RequestID: the addresses as the client named them, by key.</summary>
            public readonly Dictionary<Guid, Dictionary<string, YPAddress>> Subscriptions = new Dictionary<Guid, Dictionary<string, YPAddress>>();

            public void Post(ServiceMessage message)
            {
                Outbox.Writer.TryWrite(JsonConvert.SerializeObject(new WebMessage { Message = message, ID = message.ID, Sender = ServerID }));
            }
        }

        #region Start/stop
        public static async Task<ScadaServer> StartAsync(string url, string plantPath = null)
        {
            var server = new ScadaServer { Plant = Plant.Load(plantPath ?? Path.Combine(AppContext.BaseDirectory, "plant.json")) };
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.WebHost.UseUrls(url);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Services.Configure<HostOptions>(o => o.ShutdownTimeout = TimeSpan.FromSeconds(2));
            var app = builder.Build();
            app.UseWebSockets();
            app.Run(server.HandleHttp);
            app.Lifetime.ApplicationStopping.Register(() => server.DropAll());
            await app.StartAsync();
            server.App = app;
            server.Url = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            return server;
        }

        public async Task StopAsync()
        {
            DropAll();
            await App.StopAsync();
            await App.DisposeAsync();
        }

        public Task WaitForShutdownAsync()
        {
            return App.WaitForShutdownAsync();
        }
        #endregion

        #region Connection
        async Task HandleHttp(HttpContext context)
        {
            if (context.Request.Path != "/")
            {
                context.Response.StatusCode = 404;
                return;
            }
            if (!context.WebSockets.IsWebSocketRequest)
            {
                await context.Response.WriteAsync("VASP SCADA server stand-in: open a WebSocket here with basic authentication.\n");
                return;
            }
            var user = Authenticate(context.Request.Headers.Authorization);
            if (user == null)
            {
                Log($"refused {context.Connection.RemoteIpAddress}: wrong or missing user/password");
                context.Response.StatusCode = 401;
                context.Response.Headers.WWWAuthenticate = "Basic realm=\"VASP\"";
                return;
            }
            var client = new Client { Socket = await context.WebSockets.AcceptWebSocketAsync(), User = user };
            lock (Gate)
                Clients.Add(client);
            Log($"{user.Name} connected");
            var writer = Write(client);
            try
            {
                await Read(client);
            }
            catch (Exception e) when (e is WebSocketException || e is OperationCanceledException || e is IOException || e is ObjectDisposedException)
            {
            }
            finally
            {
                lock (Gate)
                    Clients.Remove(client);
                client.Outbox.Writer.TryComplete();
                await writer;
                client.Socket.Dispose();
                Log($"{user.Name} disconnected");
            }
        }

        User Authenticate(string header)
        {
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                return null;
            string pair;
            try { pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())); }
            catch (FormatException) { return null; }
            var colon = pair.IndexOf(':');
            if (colon < 0)
                return null;
            var name = pair.Substring(0, colon);
            var password = pair.Substring(colon + 1);
            lock (Gate)
                return Plant.Users.FirstOrDefault(u => string.Equals(u.Name, name, StringComparison.OrdinalIgnoreCase) && u.Password == password);
        }

        async Task Read(Client client)
        {
            var buffer = new byte[16384];
            var message = new MemoryStream();
            while (client.Socket.State == WebSocketState.Open)
            {
                var result = await client.Socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    await client.Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "bye", CancellationToken.None);
                    return;
                }
                message.Write(buffer, 0, result.Count);
                if (result.EndOfMessage)
                {
                    Receive(client, Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length));
                    message.SetLength(0);
                }
            }
        }

        async Task Write(Client client)
        {
            try
            {
                await foreach (var text in client.Outbox.Reader.ReadAllAsync())
                    await client.Socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            catch (Exception)
            {
                client.Socket.Abort();
            }
        }

        /// <summary>Closes every client connection at once, as a lost connection (no close handshake).</summary>
        public int DropAll()
        {
            lock (Gate)
            {
                foreach (var client in Clients)
                    client.Socket.Abort();
                return Clients.Count;
            }
        }
        #endregion

        #region Requests
        void Receive(Client client, string text)
        {
            ServiceMessage message;
            try
            {
                message = JsonConvert.DeserializeObject<WebMessage>(text)?.Message;
            }
            catch (Exception e)
            {
                Log($"{client.User.Name}: unreadable message ({e.Message})");
                Guid? id = null;
                try { id = (Guid?)(JObject.Parse(text)["Message"] as JObject)?["ID"]; }
                catch (Exception) { }
                if (id != null)
                    lock (Gate)
                        client.Post(new ServiceErrorResponse { RequestID = id.Value, ErrorType = ServiceErrorResponse.ServiceErrorType.NotSupported });
                return;
            }
            if (message == null)
                return;
            lock (Gate)
            {
                var reply = Answer(client, message);
                Log($"{client.User.Name}: {message.GetType().Name} -> {reply?.GetType().Name ?? "-"}");
                if (reply != null)
                    client.Post(reply);
                Pushes.ForEach(p => p());
                Pushes.Clear();
            }
        }

        /// <summary>Pushes that follow the reply being made (run under Gate after the reply is posted).</summary>
        readonly List<Action> Pushes = new List<Action>();

        ServiceMessage Answer(Client client, ServiceMessage message)
        {
            var user = client.User;
            switch (message)
            {
                case ServiceRequestUserInfo _:
                    return new ServiceItemResponseMessage<User>(message, user);
                case ServiceRequestLocations _:
                    return new ServiceListResponseMessage<Location>(message, Plant.Locations.Where(l => user.Stations.Contains(l.ID)).ToList());
                case ServiceRequestAlarmCauses _:
                    return new ServiceListResponseMessage<string>(message, Plant.Causes.ToList());
                case ServiceRequestWorkOrders _:
                    return new ServiceListResponseMessage<WorkOrderReport>(message, Plant.WorkOrders.Where(w => user.Stations.Contains(w.Location)).ToList());
                case ServiceRequestNewAlarms _:
                    var triggered = Names.Enum<AlarmState.AlarmStateType>("Triggered");
                    return new ServiceListResponseMessage<Alarm>(message, Plant.AlarmsOf(user).Where(a => a.State.Type == triggered).ToList());
                case ServiceRequestAlarms _:
                    return new ServiceListResponseMessage<Alarm>(message, Plant.AlarmsOf(user).ToList());
                case ServiceRequestPartTypedAlarms part:
                    return new ServiceListResponseMessage<Alarm>(message, PartOfAlarms(user, part));
                case ServiceRequestAlarmSetState set:
                    return SetAlarmState(user, set);
                case ServiceRequestProcessScreen screen:
                    return Screen(user, screen);
                case ServiceUserProcessDataRequest process:
                    return Process(client, process);
                case ServiceScriptExceptionEvent script:
                    _ScriptErrors.Add(script.ToString());
                    Log($"{user.Name}: script exception {script}");
                    return null;
                case ServiceEvent other:
                    Log($"{user.Name}: event {other}");
                    return null;
                case ServiceRequest _:
                    return new ServiceErrorResponse(message, ServiceErrorResponse.ServiceErrorType.NotSupported);
                default:
                    return null;
            }
        }

        List<Alarm> PartOfAlarms(User user, ServiceRequestPartTypedAlarms part)
        {
            var location = (part as ServiceRequestPartLocationAlarms)?.LocationID;
            var latest = Plant.Alarms.FirstOrDefault(a => a.ID == part.Latest);
            var alarms = Plant.AlarmsOf(user)
                .Where(a => part.Filter == null || part.Filter.Count == 0 || part.Filter.Contains(a.State.Type))
                .Where(a => location == null || a.DescentID == location)
                .Where(a => latest == null || Plant.After(a, latest));
            return (part.Max > 0 ? alarms.Take(part.Max) : alarms).ToList();
        }

        ServiceMessage SetAlarmState(User user, ServiceRequestAlarmSetState set)
        {
            var alarm = Plant.Alarms.FirstOrDefault(a => a.ID == set.Alarm);
            if (alarm == null || set.State == null || !user.Stations.Contains(alarm.DescentID))
                return new ServiceErrorResponse(set, ServiceErrorResponse.ServiceErrorType.InvalidGuid);
            var assigning = !string.IsNullOrEmpty(set.State.Text) || set.State.Type.Equals(Names.Enum<AlarmState.AlarmStateType>("Assigned"));
            if (!user.IsInRole(assigning ? UserRoles.Assign : UserRoles.Acknowledge))
                return new ServiceErrorResponse(set, ServiceErrorResponse.ServiceErrorType.NotSupported);
            alarm.States.Add(new AlarmState { Type = set.State.Type, Text = set.State.Text ?? "", Time = DateTime.Now, User = user.ID });
            Pushes.Add(() => PushAlarm(alarm));
            return new ServiceOkResponse(set);
        }

        ServiceMessage Screen(User user, ServiceRequestProcessScreen request)
        {
            if (!user.Stations.Contains(request.Location) || Plant.Location(request.Location) == null)
                return ImageError(request, "UnknownLocation");
            var screen = Plant.Screen(request.Location, request.ScreenName);
            if (screen == null)
                return ImageError(request, "ScreenNotAvailable");
            return new ServiceItemResponseMessage<YPStationScreen>(request, screen);
        }

        ServiceMessage Process(Client client, ServiceUserProcessDataRequest request)
        {
            var user = client.User;
            if (!user.Stations.Contains(request.LocationID) || Plant.Location(request.LocationID) == null)
                return ImageError(request, "UnknownLocation");
            switch (request)
            {
                case ServiceRequestProcessStartDataUpdates start:
                    var addresses = new Dictionary<string, YPAddress>();
                    foreach (var address in start.AddressList ?? new List<YPAddress>())
                        if (TryKey(address?.Address, out var key))
                            addresses[key] = address;
                    client.Subscriptions[start.RequestID] = addresses;
                    Pushes.Add(() => client.Post(new ServiceDataUpdateMessage<YPAddressValue>(start.RequestID, addresses.Select(a => Copy(Plant.Value(a.Key), a.Value)).ToList())));
                    return new ServiceOkResponse(request);
                case ServiceRequestProcessStopDataUpdates stop:
                    client.Subscriptions.Remove(stop.RequestID);
                    return new ServiceOkResponse(request);
                case ServiceRequestProcessSetData set:
                    if (!user.IsInRole(UserRoles.ChangeSetPoint))
                        return new ServiceErrorResponse(request, ServiceErrorResponse.ServiceErrorType.NotSupported);
                    var stored = new List<YPAddressValue>();
                    var keys = new List<string>();
                    foreach (var value in set.ChangedData ?? new List<YPAddressValue>())
                        if (TryKey(value?.Address?.Address, out var key))
                        {
                            var current = Plant.Value(key);
                            current.Values = value.Values?.Count > 0 ? value.Values.ToList() : new List<int> { 0 };
                            current.Time = DateTime.Now;
                            keys.Add(key);
                            stored.Add(Copy(current, value.Address));
                        }
                    Pushes.Add(() => PushValues(keys));
                    return new ServiceListResponseMessage<YPAddressValue>(request, stored);
                case ServiceRequestProcessReset reset:
                    if (!user.IsInRole(UserRoles.ChangeSetPoint))
                        return new ServiceErrorResponse(request, ServiceErrorResponse.ServiceErrorType.NotSupported);
                    if (TryKey(reset.Address?.Address, out var resetKey))
                    {
                        Plant.SetValue(resetKey, 0, DateTime.Now);
                        Pushes.Add(() => PushValues(new List<string> { resetKey }));
                    }
                    return new ServiceOkResponse(request);
                default:
                    return new ServiceErrorResponse(request, ServiceErrorResponse.ServiceErrorType.NotSupported);
            }
        }

        static ServiceMessage ImageError(ServiceMessage request, string status)
        {
            return new YPImageErrorResponseMessage(request, Names.Enum<YPImageErrorResponseMessage.YPImageStatusType>(status));
        }

        static bool TryKey(string address, out string key)
        {
            try { key = Plant.Key(address); return true; }
            catch (ArgumentException) { key = null; return false; }
        }

        static YPAddressValue Copy(YPAddressValue value, YPAddress address)
        {
            return new YPAddressValue(address) { Values = value.Values.ToList(), Time = value.Time };
        }
        #endregion

        #region Pushes (under Gate)
        void PushAlarm(Alarm alarm)
        {
            foreach (var client in Clients.Where(c => c.User.Stations.Contains(alarm.DescentID)))
                client.Post(new ServiceUpdateMessage<Alarm>(new List<Alarm> { alarm }, new List<Alarm>()));
        }

        void PushValues(List<string> keys)
        {
            foreach (var client in Clients)
                foreach (var subscription in client.Subscriptions)
                {
                    var updates = keys.Distinct().Where(subscription.Value.ContainsKey).Select(k => Copy(Plant.Values[k], subscription.Value[k])).ToList();
                    if (updates.Count > 0)
                        client.Post(new ServiceDataUpdateMessage<YPAddressValue>(subscription.Key, updates));
                }
        }
        #endregion

        #region The field (standard input, tests)
        /// <summary>Raises a new alarm at the location and pushes it to the clients that have the station.</summary>
        public Alarm RaiseAlarm(int locationNumber, string text)
        {
            lock (Gate)
            {
                var alarm = Plant.NewAlarm(Plant.Location(locationNumber), text, Names.Enum<Alarm.AlarmType>("Alarm"), DateTime.Now);
                Plant.Alarms.Add(alarm);
                PushAlarm(alarm);
                return alarm;
            }
        }

        /// <summary>Renames a location and pushes it to the clients that have the station.</summary>
        public Location RenameLocation(int locationNumber, string name)
        {
            lock (Gate)
            {
                var location = Plant.Location(locationNumber);
                location.Name = name;
                foreach (var client in Clients.Where(c => c.User.Stations.Contains(location.ID)))
                    client.Post(new ServiceUpdateMessage<Location>(new List<Location> { location }, new List<Location>()));
                return location;
            }
        }

        /// <summary>Changes the value of an address ("10000101", or 6 characters for length 01) and pushes it to the subscribed screens.</summary>
        public void SetValue(string address, int value)
        {
            lock (Gate)
            {
                var key = Plant.Key(address);
                Plant.SetValue(key, value, DateTime.Now);
                PushValues(new List<string> { key });
            }
        }

        /// <summary>The current value of an address, as SetValue stores it; null when unknown.</summary>
        public long? GetValue(string address)
        {
            lock (Gate)
                return Plant.Values.TryGetValue(Plant.Key(address), out var value) ? Plant.Number(value) : (long?)null;
        }

        /// <summary>A copy of the alarms (newest first) for tests to read.</summary>
        public List<Alarm> GetAlarms()
        {
            lock (Gate)
                return JsonConvert.DeserializeObject<List<Alarm>>(JsonConvert.SerializeObject(Plant.Alarms.OrderByDescending(a => a.Root.Time)));
        }

        /// <summary>One line of standard input; returns what to print.</summary>
        public string Command(string line)
        {
            var words = (line ?? "").Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (words.FirstOrDefault()?.ToLowerInvariant())
                {
                    case null:
                        return "";
                    case "alarm" when words.Length == 3 && int.TryParse(words[1], out var number):
                        var alarm = RaiseAlarm(number, words[2]);
                        return $"alarm {alarm.ID} raised at {alarm.DescentName}: {alarm.AlarmText}";
                    case "value" when words.Length == 3 && int.TryParse(words[2], out var value):
                        SetValue(words[1], value);
                        return $"{Plant.Key(words[1])} = {value}";
                    case "location" when words.Length == 3 && int.TryParse(words[1], out var location):
                        return $"location {location} is now {RenameLocation(location, words[2]).Name}";
                    case "drop":
                        return $"dropped {DropAll()} client(s)";
                    case "alarms":
                        lock (Gate)
                            return string.Join(Environment.NewLine, Plant.Alarms.OrderByDescending(a => a.Root.Time).Select(a => $"{a.Root.Time:HH:mm} {a.State.Type,-12} {a.DescentName}: {a.AlarmText}"));
                    case "values":
                        lock (Gate)
                            return string.Join(Environment.NewLine, Plant.Values.OrderBy(v => v.Key).Select(v => $"{v.Key} = {Plant.Number(v.Value)}"));
                    case "clients":
                        lock (Gate)
                            return $"{Clients.Count} client(s): {string.Join(", ", Clients.Select(c => c.User.Name))}";
                    default:
                        return "commands: alarm LOCATIONNUMBER TEXT | value ADDRESS N | location LOCATIONNUMBER NAME | drop | alarms | values | clients";
                }
            }
            catch (ArgumentException e)
            {
                return e.Message;
            }
        }
        #endregion
    }
}

/*
 * Checks the WebContext client against an in-process ScadaServer that is started on loopback for
 * each test and stopped afterwards. Port 0 lets the operating system choose a free port, and the
 * actual address is read back from Server.Url when logging in. The tests cover a refused and an
 * accepted login, a request and its reply, an alarm pushed by the server, and the status reported
 * when the server drops the connection. The client is closed before the server is stopped.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DataLibrary.Security;
using DataLibrary.WebClient;
using DataModel.Data;
using DataModel.Model;
using SelreRex.YPClient;
using Server;
using Xunit;

namespace VASP.Tests
{
    public class TransportTests : IAsyncLifetime
    {
        private ScadaServer Server;
        private readonly WebContext Client = new WebContext();

        public async Task InitializeAsync()
        {
            Server = await ScadaServer.StartAsync("http://127.0.0.1:0");
            // The log delegate discards every line, so server output stays out of the test run.
            Server.Log = _ => { };
        }

        public async Task DisposeAsync()
        {
            await Client.Close();
            await Server.StopAsync();
        }

        private Task<bool> LogIn(string password, string scheme = "ws://")
        {
            // The authority of Server.Url supplies the host and the port that was actually bound;
            // an empty scheme leaves a bare host:port.
            var credentials = new LoginCredentials { Server = scheme + new Uri(Server.Url).Authority, User = "operator", Password = password };
            return Client.Start(credentials, CancellationToken.None, false, "Test");
        }

        [Fact]
        public async Task AWrongPasswordIsRefusedAndTheRightOneAccepted()
        {
            // host:port alone goes over wss: the credentials don't reach the plain stand-in.
            Assert.False(await LogIn("vasp", ""));
            Assert.False(await LogIn("wrong"));
            // The failed attempts leave the client disconnected with an error status, and the same
            // client instance is then expected to accept the correct password.
            Assert.False(Client.Connected);
            Assert.NotNull(Client.ErrorStatus);

            Assert.True(await LogIn("vasp"));
            Assert.True(Client.Connected);
        }

        [Fact]
        public async Task ARequestGetsItsReply()
        {
            await LogIn("vasp");

            var reply = await Client.RequestAsync(new ServiceRequestLocations());

            var locations = Assert.IsType<ServiceListResponseMessage<Location>>(reply).List;
            Assert.Contains(locations, l => l.Number == 101);
        }

        [Fact]
        public async Task AnAlarmRaisedOnTheServerIsPushed()
        {
            await LogIn("vasp");
            var pushed = new TaskCompletionSource<ServiceMessage>();
            // Subscribing before the alarm is raised means the push cannot be missed; TrySetResult
            // keeps only the first message and ignores any that follow.
            Client.OnServiceMessageReceived += message => pushed.TrySetResult(message);

            Server.RaiseAlarm(101, "Hoogwater");

            // WaitAsync limits the wait to ten seconds and throws TimeoutException if nothing
            // arrives in that time.
            var update = Assert.IsType<ServiceUpdateMessage<Alarm>>(await pushed.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            Assert.Equal("Hoogwater", update.UpdatedItems.Single().AlarmText);
        }

        [Fact]
        public async Task ADroppedConnectionReportsConnectionLost()
        {
            await LogIn("vasp");
            var lost = new TaskCompletionSource<bool>();
            // Only the ConnectionLost status completes the source; any other status change is
            // ignored.
            Client.OnClientStatusChanged += status => { if (status == BaseWebClient.ClientStatusType.ConnectionLost) lost.TrySetResult(true); };

            Server.DropAll();

            Assert.True(await lost.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            Assert.False(Client.Connected);
        }
    }
}

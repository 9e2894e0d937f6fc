using System;
using System.IO;
using System.Threading.Tasks;
using Server;
using Xunit;

namespace VASP.Tests
{
    /// <summary>
    /// One server stand-in on a loopback port and an empty storage folder for the tests that run the app, one at a time.
    /// </summary>
    public class AppFixture : IAsyncLifetime
    {
        public ScadaServer Server { get; private set; }

        /// <summary>The address as the log-in screen takes it: the plain stand-in with its scheme (host:port alone is reached over wss).</summary>
        public string Address => "ws://" + new Uri(Server.Url).Authority;

        public async Task InitializeAsync()
        {
            // Each run gets its own empty folder under the temp path, so nothing an earlier run
            // saved is read back. It is set before the server and app start.
            Environment.SetEnvironmentVariable("VASP_STORAGE", Path.Combine(Path.GetTempPath(), "vasp-" + Guid.NewGuid()));
            // Port 0 lets the OS pick a free port; Address reads the chosen one back from
            // Server.Url.
            Server = await ScadaServer.StartAsync("http://127.0.0.1:0");
            // Server log lines are dropped so they don't flood test output.
            Server.Log = _ => { };
        }

        public Task DisposeAsync() => Server.StopAsync();
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}

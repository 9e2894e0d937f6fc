// Plain stand-in for the SCADA server (not the real one): starts ScadaServer and reads field commands from standard input.
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;

namespace Server
{
    public static class Program
    {
        /// <summary>dotnet run --project stubs/Server -- [--urls http://127.0.0.1:5080] [--plant path/to/plant.json]</summary>
        public static async Task Main(string[] args)
        {
            var settings = new ConfigurationBuilder().AddEnvironmentVariables("VASP_SERVER_").AddCommandLine(args).Build();
            var server = await ScadaServer.StartAsync(settings["urls"] ?? "http://127.0.0.1:5080", settings["plant"]);
            Console.WriteLine($"VASP SCADA server stand-in on {server.Url.Replace("http", "ws")}/ ({server.Plant.Users.Count} users, {server.Plant.Locations.Count} locations)");
            Console.WriteLine(server.Command("help"));
            var stopped = server.WaitForShutdownAsync();
            var input = Task.Run(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    if (line.Trim() == "quit")
                        return true;
                    var output = server.Command(line);
                    if (output.Length > 0)
                        Console.WriteLine(output);
                }
                return false;
            });
            // Without standard input (closed or at its end) the server runs on until Ctrl+C.
            if (await Task.WhenAny(stopped, input) == input && await input)
                await server.StopAsync();
            else
                await stopped;
        }
    }
}

// Stand-in for the game's servers (world, backend, matchmaking), which can't be had: the command
// line entry. Options: --port (80), --version (versionCode served, 1), --max-players (50).
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;

namespace GameServer
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            int port = 80;
            uint version = 1;
            int maxPlayers = 50;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port":
                        port = int.Parse(args[i + 1]);
                        break;
                    case "--version":
                        version = uint.Parse(args[i + 1]);
                        break;
                    case "--max-players":
                        maxPlayers = int.Parse(args[i + 1]);
                        break;
                }
            }
            WebApplication app = await ServerHost.StartAsync(port, version, maxPlayers);
            await app.WaitForShutdownAsync();
        }
    }
}

// Stand-in for the game's servers, which can't be had: one local web app that is the world server
// (WebSocket "/"), the account backend ("/api/..."), and the matchmaking service with its latency
// echo sockets ("/endpoint/...", "/latency/...").
using System;
using System.IO;
using System.Net;
using System.Net.WebSockets;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace GameServer
{
    public static class ServerHost
    {
        /// <summary>Builds and starts the app on 127.0.0.1:port; returns once it answers.</summary>
        public static async Task<WebApplication> StartAsync(int port = 80, uint version = 1, int maxPlayers = 50)
        {
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Services.Configure<HostOptions>(o => o.ShutdownTimeout = TimeSpan.FromMilliseconds(500));
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));
            WebApplication app = builder.Build();

            Backend backend = new Backend();
            World world = new World(maxPlayers, backend);
            CancellationToken stopping = app.Lifetime.ApplicationStopping;
            app.UseWebSockets();

            app.MapGet("/api/upgrade", () => Json(new { versionCode = version, url = "https://store.example/app" }));
            app.MapGet("/api/login", (HttpRequest request) =>
            {
                string provider = request.Query["provider"];
                string token = request.Query["token"];
                if (string.IsNullOrEmpty(provider) || string.IsNullOrEmpty(token))
                {
                    return Results.BadRequest();
                }
                return Results.Content(backend.Login(provider, token), "application/json");
            });
            app.MapGet("/api/user", (HttpRequest request) =>
            {
                string user = backend.GetUser(request.Query["key"]);
                return user == null ? Results.NotFound() : Results.Content(user, "application/json");
            });
            app.MapGet("/api/items", () => Json(Backend.Items));
            app.MapGet("/endpoint/{name}/findEach", (string name) =>
            {
                string address = "127.0.0.1:" + port;
                bool latency = name == "latency";
                var fast = new { id = "fast", ipv4 = latency ? address + "/latency/fast" : address, ipv6 = "" };
                var slow = new { id = "slow", ipv4 = latency ? address + "/latency/slow" : address, ipv6 = "" };
                return Json(new { servers = new { fast = fast, slow = slow } });
            });
            app.Map("/", (RequestDelegate)(context => HandleSocket(context, stopping, (socket, token) => RunGame(socket, world, token))));
            app.Map("/latency/fast", (RequestDelegate)(context => HandleSocket(context, stopping, (socket, token) => RunEcho(socket, 0, token))));
            app.Map("/latency/slow", (RequestDelegate)(context => HandleSocket(context, stopping, (socket, token) => RunEcho(socket, 20, token))));

            await app.StartAsync();
            _ = world.RunAsync(stopping);
            Console.WriteLine("listening on http://127.0.0.1:" + port);
            return app;
        }

        private static IResult Json(object value)
        {
            return Results.Content(JsonSerializer.Serialize(value, JsonSerializerOptions.Web), "application/json");
        }

        /// <summary>Accepts the WebSocket, runs the path's loop on it until either side ends, then closes it.</summary>
        private static async Task HandleSocket(HttpContext context, CancellationToken stopping, Func<WebSocket, CancellationToken, Task> run)
        {
            if (!context.WebSockets.IsWebSocketRequest)
            {
                context.Response.StatusCode = 404;
                return;
            }
            using WebSocket socket = await context.WebSockets.AcceptWebSocketAsync();
            using CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(stopping, context.RequestAborted);
            try
            {
                await run(socket, cts.Token);
            }
            catch (Exception)
            {
                // The server is stopping or the peer went away.
            }
            await CloseAsync(socket, cts.Token);
        }

        private static async Task RunGame(WebSocket socket, World world, CancellationToken token)
        {
            Connection connection = world.Connect();
            Task sender = connection.RunSenderAsync(socket, token);
            try
            {
                byte[] data;
                while ((data = await ReceiveAsync(socket, token)) != null)
                {
                    world.Receive(connection, data);
                }
            }
            finally
            {
                world.Disconnect(connection);
                await sender;
            }
        }

        private static async Task RunEcho(WebSocket socket, int delayMs, CancellationToken token)
        {
            byte[] data;
            while ((data = await ReceiveAsync(socket, token)) != null)
            {
                if (delayMs > 0)
                {
                    await Task.Delay(delayMs, token);
                }
                await socket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Binary, true, token);
            }
        }

        /// <summary>One whole message, or null when the peer closes.</summary>
        private static async Task<byte[]> ReceiveAsync(WebSocket socket, CancellationToken token)
        {
            byte[] buffer = new byte[4096];
            using MemoryStream message = new MemoryStream();
            while (true)
            {
                WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), token);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    return null;
                }
                message.Write(buffer, 0, result.Count);
                if (result.EndOfMessage)
                {
                    return message.ToArray();
                }
            }
        }

        private static async Task CloseAsync(WebSocket socket, CancellationToken token)
        {
            try
            {
                if (socket.State == WebSocketState.CloseReceived)
                {
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, token);
                }
            }
            catch (Exception)
            {
                // Nothing more to tell the peer.
            }
            socket.Abort();
        }
    }
}

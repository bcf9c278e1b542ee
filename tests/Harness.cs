using System;
using System.Diagnostics;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GameServer;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts as the program does on a fresh start: an empty scene and storage, fresh
/// singletons and signals, and, where it asks for one, the stand-in server on 127.0.0.1:80.
/// </summary>
public abstract class Harness : IDisposable
{
    protected const string START_UI = "Canvas/StartUI(Clone)";
    protected const string IN_GAME_UI = "Canvas/InGameUI(Clone)";
    protected const string RESPAWN_UI = "Canvas/RespawnAndShareUI(Clone)";
    protected const string SKIN_SHOP = "Canvas/SkinShopUI(Clone)";
    protected const string CAMERA = "Main Camera";

    private WebApplication server;

    protected Harness()
    {
        Restart();
        PlayerPrefs.DeleteAll();
    }

    /// <summary>
    /// Frames attach the engine's context to the test thread; the runner's own context comes
    /// back before the runner goes on, or its continuations would wait for a frame.
    /// </summary>
    public void Dispose()
    {
        SynchronizationContext runner = SynchronizationContext.Current;
        EngineLoop.Reset();
        StopServer();
        Run(0.2);
        EngineLoop.Reset();
        SynchronizationContext.SetSynchronizationContext(runner);
    }

    /// <summary>
    /// What a new start of the app forgets: the scene and every static of the scripts; stored
    /// PlayerPrefs stay.
    /// </summary>
    protected static void Restart()
    {
        EngineLoop.Reset();
        foreach (Type type in typeof(GameBehaviour).Assembly.GetTypes())
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                object value = field.IsLiteral ? null : field.GetValue(null);
                if (field.Name.StartsWith("_") || field.Name == "currentGame" || field.Name == "shareSdk")
                {
                    field.SetValue(null, null);
                }
                else if (value != null && value.GetType().Namespace == "strange.extensions.signal.impl")
                {
                    value.GetType().GetField("listener", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(value, null);
                }
            }
        }
    }

    protected void StartServer(uint version = 1, int maxPlayers = 50)
    {
        server = Task.Run(() => ServerHost.StartAsync(80, version, maxPlayers)).GetAwaiter().GetResult();
    }

    protected void StopServer()
    {
        if (server != null)
        {
            WebApplication stopping = server;
            Task.Run(async () =>
            {
                await stopping.StopAsync();
                await stopping.DisposeAsync();
            }).Wait();
            server = null;
        }
    }

    /// <summary>
    /// Builds the host's scene and runs its first frame. Tests call it themselves, not their
    /// constructors, which run outside the test on the runner's thread.
    /// </summary>
    protected static void Build()
    {
        SceneBuilder.Build();
        EngineLoop.RunFrame();
    }

    protected static void Run(double seconds)
    {
        var clock = Stopwatch.StartNew();
        while (clock.Elapsed.TotalSeconds < seconds)
        {
            EngineLoop.RunFrame();
            Thread.Sleep(5);
        }
    }

    /// <summary>
    /// Runs frames until the condition holds (an exception counts as not yet), failing after the
    /// given seconds.
    /// </summary>
    protected static void Until(Func<bool> condition, double seconds = 5)
    {
        var clock = Stopwatch.StartNew();
        while (!Holds(condition))
        {
            Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out");
            EngineLoop.RunFrame();
            Thread.Sleep(5);
        }
    }

    private static bool Holds(Func<bool> condition)
    {
        try
        {
            return condition();
        }
        catch (Exception)
        {
            return false;
        }
    }

    protected static GameObject Find(string path)
    {
        return GameObject.Find(path);
    }

    protected static bool Active(string path)
    {
        return GameObject.Find(path) != null;
    }

    protected static void Click(string path, string method, object arg = null)
    {
        if (arg == null)
        {
            Find(path).SendMessage(method);
        }
        else
        {
            Find(path).SendMessage(method, arg);
        }
    }

    protected static string Text(string path)
    {
        return Find(path).GetComponent<UnityEngine.UI.Text>().text;
    }

    protected static Next.Game.Game Game
    {
        get { return Next.Game.Game.currentGame; }
    }

    /// <summary>
    /// Starts the game from the start screen under that name and waits for the in-game UI.
    /// </summary>
    protected static void Join(string name)
    {
        Find(START_UI + "/NameInput").GetComponent<UnityEngine.UI.InputField>().text = name;
        Click(START_UI, "StartGameButtonClickListener");
        Until(() => Active(IN_GAME_UI) && Game.followObject != null && Game.followObject.GetFromTick() != null);
        Run(0.1);
    }

    protected static void Login(string method = "OnQQLoginClick")
    {
        Click(START_UI, method);
        Until(() => AssemblyCSharp.UserModule.Instance.IsLogin);
    }

    /// <summary>
    /// Another player, joined over a bare WebSocket.
    /// </summary>
    protected static ClientWebSocket JoinOther(string name)
    {
        var socket = new ClientWebSocket();
        byte[] text = Encoding.UTF8.GetBytes(name);
        byte[] packet = new byte[text.Length + 2];
        packet[0] = (byte)Next.Network.e_PacketId.PACKET_ENTER_WORLD;
        packet[1] = (byte)text.Length;
        text.CopyTo(packet, 2);
        Task.Run(async () =>
        {
            await socket.ConnectAsync(new Uri("ws://127.0.0.1:80"), CancellationToken.None);
            await socket.SendAsync(packet, WebSocketMessageType.Binary, true, CancellationToken.None);
        }).Wait();
        return socket;
    }
}

/*
 * Central game object that builds and wires the network adapter, renderer, world and input
 * pipeline, and exposes itself through the static currentGame. Init runs after construction and
 * before EnterGame. EnterGame connects, the connect handler OnOpen sends an enter-world request
 * with the player name, and the server's reply reaches World and InputManager through handlers
 * they registered. The class also maps coordinates between server world space and client drawing
 * space. It lets callers add and remove RPC and enter-world callbacks through intercepter lists.
 */
using Next.EntityPkg;
using Next.Input;
using Next.Network;
using Next.Renderer;
using Next.UI;
using strange.extensions.dispatcher.eventdispatcher.api;
using System;
using System.Collections.Generic;
using Next.Packets;
using UnityEngine;
using IEvent = strange.extensions.dispatcher.eventdispatcher.api.IEvent;

namespace Next.Game
{
    public class Game : IUI
    {
        /// <summary>
        /// Set by the constructor, so the last Game constructed is the one every static conversion
        /// reads.
        /// </summary>
        public static Game currentGame;
        public NetworkAdapter network;
        public Renderer.Renderer renderer;
        public InputManager inputManager;
        public InputPacketCreator inputPacketCreator;
        public InputPacketScheduler inputPacketScheduler;
        /// <summary>
        /// Client drawing context width
        /// </summary>
        protected int clientWidth = 200;
        /// <summary>
        /// Client drawing context height
        /// </summary>
        protected int clientHeight = 200;
        private IModelLoader modelLoader;
        public NetworkEntity followObject;
        public World world;
        private IUI ui;
        private List<ActionIntercepter<RpcRespond, Callback<RpcRespond>>> rpcIntercepters = new List<ActionIntercepter<RpcRespond, Callback<RpcRespond>>>();
        private List<ActionIntercepter<EnterWorldRespond, Callback<EnterWorldRespond>>> enterWorldIntercepters = new List<ActionIntercepter<EnterWorldRespond, Callback<EnterWorldRespond>>>();

        public string PlayerName;
        public string Token;
        public int ItemId;

        public Game()
        {
            currentGame = this;
        }

        public static float GetClientX(float x)
        {
            // Maps server x in 0..world.width to -clientWidth/2..clientWidth/2. With world width
            // 1000 and clientWidth 200, x 750 gives (0.75 - 0.5) * 200 = 50. world.width stays 0
            // until an allowed enter-world reply sets it.
            return (x / currentGame.world.width - 0.5f) * currentGame.clientWidth;
        }

        public static float GetClientY(float y)
        {
            return (y / currentGame.world.height - 0.5f) * currentGame.clientHeight;
        }

        public static float GetServerX(float x)
        {
            // Inverse of GetClientX: 50 gives (0.25 + 0.5) * 1000 = 750.
            return (x / currentGame.clientWidth + 0.5f) * currentGame.world.width;
        }

        public static float GetServerY(float y)
        {
            return (y / currentGame.clientHeight + 0.5f) * currentGame.world.height;
        }

        public void Init()
        {
            // Order matters here. The network must exist before the World and InputManager
            // constructors, which read currentGame.network. The renderer must exist before the
            // World constructor and the scheduler's Start. inputManager must exist before the
            // creator's Start, which binds to it.
            network = new BinNetworkAdapter();
            network.AddConnectHandler(OnOpen);

            renderer = new Renderer.Renderer();

            world = new World();
            inputManager = new InputManager();
            inputPacketCreator = new InputPacketCreator();
            inputPacketScheduler = new InputPacketScheduler();

            // World.Init registers its enter-world handler on the network created above.
            world.Init();
            inputPacketCreator.Start();
            inputPacketScheduler.Start();
        }

        public void deInit()
        {
            if (network != null)
            {
                network.Disconnect();
            }
        }

        public void SetModelLoader(IModelLoader loader)
        {
            modelLoader = loader;
        }

        public IModelLoader GetModelLoader()
        {
            return modelLoader;
        }

        public void SetUI(IUI ui)
        {
            this.ui = ui;
        }

        public void Update()
        {
            // Entities are interpolated first, so the renderer update sees this frame's positions.
            world.OnRendererTick();
            renderer.Update();
        }

        public void EnterGame(string name, string host, string port = "80")
        {
            var options = new ConnectionOptions();
            options.hostname = host;
            options.port = port;
            // PlayerName is set before Connect because OnOpen reads it once the connection opens.
            PlayerName = name;
            network.Connect(options);
        }

        public void OnOpen()
        {
            Debug.Log("on Open");
            var enterWorld = new EnterWorldRequest();
            enterWorld.displayName = PlayerName;

            network.SendEnterWorld(enterWorld);
        }

        public void SetPlayerTick(Entity tick)
        {
            if (ui == null)
            {
                return;
            }
            ui.SetPlayerTick(tick);
        }

        public void AddRpcHandler(string rpcName, Callback<RpcRespond> callback)
        {
            // Wraps the callback together with the shared list. The network is given the wrapper's
            // OnActionCallback, which looks the callback up in the list on every call.
            var actionIntercepter = new ActionIntercepter<RpcRespond, Callback<RpcRespond>>(rpcName, callback, rpcIntercepters);
            rpcIntercepters.Add(actionIntercepter);
            Debug.LogFormat("Add item {0} name {1}", rpcIntercepters.Count - 1, actionIntercepter.actionName);
            // With no network yet, the entry only goes into the list and the network never calls
            // it.
            if (network != null)
            {
                network.AddRpcHandler(rpcName, actionIntercepter.OnActionCallback);
            }
        }

        public void RemoveRpcHandler(string rpcName, Callback<RpcRespond> callback)
        {
            // Walks backward so RemoveAt skips no entry, and it removes every entry matching both
            // name and callback. The wrapper stays registered with the network but no longer finds
            // a match, so the callback stops running.
            for (int i = rpcIntercepters.Count - 1; i >= 0; i--)
            {
                var item = rpcIntercepters[i];
                if (item.actionName.Equals(rpcName) && item.callback == callback)
                {
                    Debug.LogFormat("Remove item {0} name {1}", i, item.actionName);
                    rpcIntercepters.RemoveAt(i);
                }
            }
        }

        public void AddEnterWorldHandler(Callback<EnterWorldRespond> callback)
        {
            var actionIntercepter = new ActionIntercepter<EnterWorldRespond, Callback<EnterWorldRespond>>("EnterWorld", callback, enterWorldIntercepters);
            enterWorldIntercepters.Add(actionIntercepter);
            Debug.LogFormat("Add item {0} name {1}", enterWorldIntercepters.Count - 1, actionIntercepter.actionName);

            if (network != null)
            {
                network.AddEnterWorldHandler(actionIntercepter.OnActionCallback);
            }
        }

        public void RemoveEnterWorldHandler(Callback<EnterWorldRespond> callback)
        {
            for (int i = enterWorldIntercepters.Count - 1; i >= 0; i--)
            {
                var item = enterWorldIntercepters[i];
                // Only the callback is compared, since every entry in this list is named
                // "EnterWorld".
                if (item.callback == callback)
                {
                    Debug.LogFormat("Remove item {0} name {1}", i, item.actionName);
                    enterWorldIntercepters.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Pairs a name and callback with the list they live in, so lookups at call time see later
        /// removals.
        /// </summary>
        private class ActionIntercepter<T, Callback>
        {
            internal string actionName;
            internal UI.Callback<T> callback;
            List<ActionIntercepter<T, UI.Callback<T>>> intercepters;

            internal ActionIntercepter(string rpcName, UI.Callback<T> callback, List<ActionIntercepter<T, UI.Callback<T>>> intercepters)
            {
                this.actionName = rpcName;
                this.callback = callback;
                this.intercepters = intercepters;
            }

            /// <summary>
            /// Calls every entry matching this name and callback. When the same callback is
            /// registered twice, each network callback fires it twice. A callback may remove
            /// itself, as the entries are walked on a copy.
            /// </summary>
            public void OnActionCallback(T data)
            {
                foreach (var item in intercepters.ToArray())
                {
                    if (item.actionName.Equals(actionName) && item.callback.Equals(callback))
                    {
                        item.callback(data);
                    }
                }
            }
        }
    }
}

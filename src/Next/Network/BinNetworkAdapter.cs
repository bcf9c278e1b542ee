/*
 * Connects to a game server over a WebSocket, sends packets encoded by BinCodec and hands decoded
 * packets to the dispatcher under the name of their opcode. Socket callbacks update the connected
 * and connecting flags and raise connect, close and error events. After a close or an error, a
 * reconnect is scheduled one second later while the player is in the world. Every binary message
 * also calls SendPingIfNecessary, which keeps at most one ping in flight and spaces pings at least
 * five seconds apart; OnPing turns the round trip into the reported latency.
 */
using strange.extensions.dispatcher.eventdispatcher.api;
using BestHTTP.WebSocket;
using UnityEngine;
using Newtonsoft.Json;
using Next.Packets;
using System;
using Newtonsoft.Json.Linq;
using Next.Util;
using UniRx;

namespace Next.Network
{
    public class BinNetworkAdapter : NetworkAdapter
    {
        protected WebSocket socket;
        protected ConnectionOptions options;
        /// <summary>
        /// Set when a ping is sent and cleared when its response arrives; while it is set, no new
        /// ping goes out.
        /// </summary>
        private DateTime? pingStart = null;
        /// <summary>
        /// Time the last ping response arrived, used to hold off the next ping for five seconds.
        /// </summary>
        private DateTime? pingCompletion = null;
        
        private long pingValue;
        
        private BinCodec codec;
        
        /// <summary>
        /// Registers SendPingIfNecessary as the connect handler and OnPing for ping responses, and
        /// listens for its own connected and close events to keep the flags in step.
        /// </summary>
        public BinNetworkAdapter()
        {
            codec = new BinCodec();
            AddConnectHandler(this.SendPingIfNecessary);
            AddPingHandler(this.OnPing);

            this.dispatcher.AddListener(EVENT_CONNECTED, this.OnConnectEvent);
            this.dispatcher.AddListener(EVENT_CLOSE, this.OnCloseEvent);
        }

        public void OnConnectEvent(IEvent data)
        {
            Debug.Log("Successfully connected to Websocket: " + data.data);
            connecting = false;
            connected = true;
        }

        public void OnCloseEvent(IEvent data)
        {
            Debug.Log("Websocket connection has been closed: " + data.data);
            connecting = false;
            connected = false;

            // trying to reconnect only if the game is already playing
            if (Game.Game.currentGame.world.GetInWorld()) {
                Observable.Timer(TimeSpan.FromSeconds(1)).Subscribe(x => {
                    this.Reconnect();
                });
            }
        }

        private bool connected = false, connecting = false;
        public override void Connect(ConnectionOptions options)
        {
            if (connecting) {
                return;
            }
            
            this.options = options;
            connected = false;
            connecting = true;
            
            string url = "ws://" + options.hostname + ":" + options.port;
            Debug.Log("Connecting Socket: " + url);
            
            this.socket = new WebSocket(new Uri(url));
            
            // Handlers are bound to the new socket before Open, so that no callback arrives
            // unhandled.
            BindEventListeners();
            this.socket.Open();
        }

        public override void Disconnect()
        {
            if (this.socket != null)
            {
                this.socket.Close();
            }
        }

        public override void Reconnect()
        {
            if (!this.autoReconnect)
            {
                return;
            }
            
            // Reuses the options from the last Connect call, so Connect must have run at least
            // once.
            Debug.Log("Attempting to reconnect..." + this.options.hostname);
            this.Connect(this.options);
        }
        
        protected override void SendPacket(e_PacketId packetId, NetworkMessagePackets data)
        {
            // Packets sent while not connected are dropped, not queued.
            if (!connected) {
                return;
            }

            byte[] bytes = this.codec.encode(packetId, data);
            
            UniRx.IObservable<Unit> task = Observable.Start(() => {
                this.socket.Send(bytes);
            });
            
            task.Subscribe();
        }

        protected void BindEventListeners()
        {
            this.socket.OnOpen += this.OnOpen;
            this.socket.OnMessage += this.OnMessageReceived;
            this.socket.OnBinary += this.OnBinary;
            this.socket.OnClosed += this.OnClosed;
            this.socket.OnError += this.OnError;
        }
        
        public override long GetPing()
        {
            return this.pingValue;
        }
        
        // NOTE: force ping to be called on every packet
        // THIS MUST BE CALLED IN OTHER METHODS THAT ARE DISPATCHED FROM THE SOCKET
        public void SendPingIfNecessary()
        {
            // Marks the connection as live, since this runs for every received packet.
            connecting = false;
            connected = true;
            
            if(this.pingStart.HasValue) {
                return;
            }
            
            if (this.pingCompletion.HasValue) {
                // Milliseconds since the last response: a response 3000 ms ago skips the ping,
                // while one 6000 ms ago lets it go out.
                long completionElapsed = Util.Util.GetNowInMillsecond() - this.pingCompletion.Value.Ticks / TimeSpan.TicksPerMillisecond;

                if (completionElapsed <= 5000) {
                    return;
                }
            }

            this.pingStart = DateTime.Now;
            PingRequest request = new PingRequest();
            request.nonce = 0;
            this.SendPing(request);
        }

        public void OnPing(PingRespond data)
        {
            DateTime now = DateTime.Now;
            // Half the round trip in milliseconds: a ping sent at 1000 ms and answered at 1080 ms
            // gives 40. pingStart must be set, or Value throws.
            this.pingValue = (now.Ticks/TimeSpan.TicksPerMillisecond - this.pingStart.Value.Ticks/TimeSpan.TicksPerMillisecond) / 2;
            this.pingStart = null;
            this.pingCompletion = now;
        }
        
        #region eventHandlers
        void OnBinary(WebSocket ws, byte[] data)
        {
            this.SendPingIfNecessary();
            
            // Each binary frame is decoded and dispatched with the opcode's enum name as the event
            // key.
            NetworkMessagePackets packet = this.codec.decode(data);
            this.dispatcher.Dispatch(packet.opcode.ToString(), packet);
        }
        
        void OnOpen(WebSocket ws)
        {
            Debug.Log(string.Format("-WebSocket Open!\n"));

            this.dispatcher.Dispatch(EVENT_CONNECTED);
        }

        void OnMessageReceived(WebSocket ws, string message)
        {
            Debug.Log(string.Format("-Message received: {0}\n", message));
        }

        void OnClosed(WebSocket ws, UInt16 code, string message)
        {
            Debug.Log(string.Format("-WebSocket closed! Code: {0} Message: {1}",
                                         code,
                                         message ));
            // The closed socket is dropped so that Disconnect does nothing afterwards; the close
            // event then runs OnCloseEvent.
            this.socket = null;

            this.dispatcher.Dispatch(EVENT_CLOSE);
            connected = false;
            connecting = false;
        }

        void OnError(WebSocket ws, Exception ex)
        {
            string errorMsg = string.Empty;

            // The server status and message are added only when the request has a response, and
            // they appear in the log only when ex is null.
            if (ws.InternalRequest.Response != null)
                errorMsg = string.Format( "Status Code from Server: {0} and Message: {1}",
                                              ws.InternalRequest.Response.StatusCode,
                                              ws.InternalRequest.Response.Message );
            string msg = string.Format("-An error occured: {0}\n", (ex != null ? ex.Message : "Unknown Error " + errorMsg));
            Debug.Log( msg );

            this.socket = null;
            
            this.dispatcher.Dispatch(EVENT_ERROR);
            connecting = false;
            connected = false;
            
            // trying to reconnect
            if (Game.Game.currentGame.world.GetInWorld()) {
                Observable.Timer(TimeSpan.FromSeconds(1)).Subscribe(x => {
                    this.Reconnect();
                });
            }
        }
        #endregion
    }
}

/*
 * Base for network transports. Subclasses implement connect, disconnect, reconnect, ping and the
 * raw SendPacket, while this class supplies typed send methods and handler registration. Each Send
 * method tags its request with a packet id and passes it to SendPacket. Handlers live in a
 * StrangeIoC EventDispatcher, keyed either by the packet id's ToString name or by the connected,
 * close and error strings. Typed wrappers cast the event's data to the expected packet class
 * before calling the user's callback. NetworkEvent builds such an event for an enter-world reply.
 */
using System.Runtime.CompilerServices;
using fastJSON;
using Next.Packets;
using strange.extensions.dispatcher.eventdispatcher.api;
using strange.extensions.dispatcher.eventdispatcher.impl;
using UnityEngine;

namespace Next.Network
{
    public abstract class NetworkAdapter
    {
        /// <summary>
        /// Dispatcher keys for connection events, kept apart from packet ids' names.
        /// </summary>
        public static string EVENT_CONNECTED = "connected";
        public static string EVENT_CLOSE = "close";
        public static string EVENT_ERROR = "error";
        public bool autoReconnect = true;

        /// <summary>
        /// Holds every listener registered below; protected so that subclasses can use the same
        /// dispatcher.
        /// </summary>
        protected EventDispatcher dispatcher;

        public NetworkAdapter()
        {
            dispatcher = new EventDispatcher();
        }

        public abstract void Connect(ConnectionOptions options);

        public abstract void Disconnect();

        public abstract void Reconnect();

        public abstract long GetPing();

        protected abstract void SendPacket(e_PacketId eventId, NetworkMessagePackets data);

        public void SendEnterWorld(EnterWorldRequest data)
        {
            SendPacket(e_PacketId.PACKET_ENTER_WORLD, data);
        }

        public void SendInput(InputRequest data)
        {
            SendPacket(e_PacketId.PACKET_INPUT, data);
        }

        public void SendPing(PingRequest data)
        {
            SendPacket(e_PacketId.PACKET_PING, data);
        }

        public void SendRpc(RpcRequest data)
        {
            SendPacket(e_PacketId.PACKET_RPC, data);
        }

        /// <summary>
        /// Listeners are keyed by the enum member's name, so an event needs a type such as
        /// "PACKET_PING" to reach them.
        /// </summary>
        private void AddPacketHandler(e_PacketId eventId, strange.extensions.dispatcher.eventdispatcher.api.EventCallback callback)
        {
            dispatcher.AddListener(eventId.ToString(), callback);
        }

        public void AddEnterWorldHandler(EnterWorldCallback callback)
        {
            var wrap = new NetworkCallback<EnterWorldRespond>(callback);
            AddPacketHandler(e_PacketId.PACKET_ENTER_WORLD, new NetworkCallbackCls<EnterWorldRespond>(wrap).OnCallback);
        }

        public void AddEntityUpdateHandler(EntityUpdateCallback callback)
        {
            var wrap = new NetworkCallback<EntityUpdate>(callback);
            AddPacketHandler(e_PacketId.PACKET_ENTITY_UPDATE, new NetworkCallbackCls<EntityUpdate>(wrap).OnCallback);
        }

        public void AddPingHandler(PingCallback callback)
        {
            var wrap = new NetworkCallback<PingRespond>(callback);
            AddPacketHandler(e_PacketId.PACKET_PING, new NetworkCallbackCls<PingRespond>(wrap).OnCallback);
        }

        /// <summary>
        /// Every RPC handler listens on the same PACKET_RPC key. RpcCallbackCls filters by name, so
        /// each handler sees every RPC reply but calls back only for its own name.
        /// </summary>
        public void AddRpcHandler(string name, RpcCallback callback)
        {
            var wrap = new NetworkCallback<RpcRespond>(callback);
            AddPacketHandler(e_PacketId.PACKET_RPC, new RpcCallbackCls(name, wrap).OnCallback);
        }

        public void AddConnectHandler(EventCallback callback)
        {
            dispatcher.AddListener(EVENT_CONNECTED, callback);
        }

        /// <summary>
        /// Overload for listeners that take no event argument.
        /// </summary>
        public void AddConnectHandler(EmptyCallback callback)
        {
            dispatcher.AddListener(EVENT_CONNECTED, callback);
        }
        public void AddCloseHandler(EventCallback callback)
        {
            dispatcher.AddListener(EVENT_CLOSE, callback);
        }

        public void AddErrorHandler(EventCallback callback)
        {
            dispatcher.AddListener(EVENT_ERROR, callback);
        }
    }

    /// <summary>
    /// Adapts a typed NetworkCallback to the dispatcher's IEvent callback shape.
    /// </summary>
    public class NetworkCallbackCls<T>
    {
        NetworkCallback<T> callback;

        public NetworkCallbackCls(NetworkCallback<T> callback)
        {
            this.callback = callback;
        }

        public void OnCallback(IEvent data)
        {
            // Direct cast: a payload of any type other than T throws InvalidCastException here.
            T p = (T)data.data;
            callback(p);
        }
    }

    public class RpcCallbackCls
    {
        NetworkCallback<RpcRespond> callback;
        string name;

        public RpcCallbackCls(string name, NetworkCallback<RpcRespond> callback)
        {
            this.name = name;
            this.callback = callback;
        }

        public void OnCallback(IEvent data)
        {
            RpcRespond p = (RpcRespond)data.data;
            // Exact, case-sensitive comparison: a reply named "Buy" does not reach a handler
            // registered for "buy".
            if(p.name == name){
                callback(p);
            }
        }
    }

    /// <summary>
    /// Event whose type is set to the enter-world packet id's name, so it reaches
    /// AddEnterWorldHandler listeners.
    /// </summary>
    public class NetworkEvent : TmEvent
    {
        public NetworkEvent(EnterWorldRespond data)
        {
            type = e_PacketId.PACKET_ENTER_WORLD.ToString();
            this.data = data;
        }

        public NetworkEvent()
        {
        }
    }
}

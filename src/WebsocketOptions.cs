/*
 * Holds the host name and port, both as strings, for a websocket.
 */
using Next.Network;
using Network;
using Next.Packets;
using System.Runtime.CompilerServices;

public class WebsocketOptions
{
    public string hostname;
    public string port;
}

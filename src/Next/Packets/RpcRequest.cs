/*
 * RPC call sent through SendRpc: a name and a string-keyed body.
 */
using System;
using System.Collections.Generic;

namespace Next.Packets
{
    public class RpcRequest : NetworkMessagePackets
    {
        public string name;
        public Dictionary<string, Object> body;
    }
}

/*
 * RPC reply; RpcCallbackCls matches its name against registered handlers.
 */
using System;

namespace Next.Packets
{
    public class RpcRespond : NetworkMessagePackets
    {
        public string name;
        public Object response;
    }
}

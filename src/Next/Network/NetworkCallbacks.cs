using Next.Packets;

namespace Next.Network
{
    public delegate void NetworkCallback<T>(T data);

    public delegate void EnterWorldCallback(EnterWorldRespond data);

    public delegate void EntityUpdateCallback(EntityUpdate data);

    public delegate void PingCallback(PingRespond data);

    public delegate void RpcCallback(RpcRespond data);

    /// <summary>
    /// Called by the replicator with each entity update once its tick is due, or as it arrives.
    /// </summary>
    public delegate void TickUpdateCallback(EntityUpdate data);
}

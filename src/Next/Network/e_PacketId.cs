namespace Next.Network
{
    /// <summary>
    /// First byte of every packet. The stand-in server uses the same values.
    /// </summary>
    public enum e_PacketId : byte
    {
        PACKET_ENTITY_UPDATE = 0,
        PACKET_PING = 1,
        PACKET_INPUT = 2,
        PACKET_ENTER_WORLD = 3,
        PACKET_RPC = 4
    }
}

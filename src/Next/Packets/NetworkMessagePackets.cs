/*
 * Base of every packet class, with an optional packet id opcode.
 */
namespace Next.Packets
{
    public class NetworkMessagePackets
    {
        public Next.Network.e_PacketId? opcode;
    }
}

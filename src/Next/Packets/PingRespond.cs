/*
 * Ping reply; it carries no fields beyond the inherited opcode.
 */
namespace Next.Packets
{
    public class PingRespond : NetworkMessagePackets
    {
    }
}

/*
 * Ping packet sent through SendPing, carrying an int nonce.
 */
namespace Next.Packets
{
    public class PingRequest : NetworkMessagePackets
    {
        public int nonce;
    }
}

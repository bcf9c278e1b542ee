/*
 * Request to enter the world, carrying the player's display name.
 */
namespace Next.Packets
{
    public class EnterWorldRequest : NetworkMessagePackets
    {
        public string displayName;
    }
}

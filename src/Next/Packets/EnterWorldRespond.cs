/*
 * Server reply to entering the world. Replication ignores it when allowed is 0, and otherwise
 * derives msPerTick from tickRate.
 */
namespace Next.Packets
{
    public class EnterWorldRespond : NetworkMessagePackets
    {
        public uint allowed;
        public uint uid;
        public uint startingTick;
        public uint tickRate;
        public uint effectiveTickRate;
        public uint players;
        public uint maxPlayers;
        public uint chatChannel;
        public string effectiveDisplayName;
        public int x1;
        public int y1;
        public int x2;
        public int y2;
    }
}

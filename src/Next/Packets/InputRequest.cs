/*
 * Input packet sent through SendInput. Every field is a nullable uint, so a field can be left null
 * as unset.
 */
namespace Next.Packets
{
    public class InputRequest : NetworkMessagePackets
    {
        public uint? left;
        public uint? right;
        public uint? down;
        public uint? up;
        public uint? space;
        public uint? respawn;
        public uint? worldX;
        public uint? worldY;
        public uint? distance;
        public uint? mouseDown;
        public uint? mouseMovedWhileDown;
        public uint? mouseMoved;
        public uint? mouseUp;
    }
}

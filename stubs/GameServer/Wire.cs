// Stand-in for the game's server, which can't be had: the byte reader and writer of its binary
// protocol, written to match the client's codec (little-endian, LEB128 varints, length-prefixed UTF-8).
using System.IO;
using System.Text;

namespace GameServer
{
    public class PacketWriter
    {
        private readonly MemoryStream stream = new MemoryStream();
        private readonly BinaryWriter writer;

        public PacketWriter() => writer = new BinaryWriter(stream);

        public PacketWriter(byte packetId) : this() => U8(packetId);

        public void Bytes(byte[] data) => writer.Write(data);
        public void U8(byte value) => writer.Write(value);
        public void U16(ushort value) => writer.Write(value);
        public void U32(uint value) => writer.Write(value);
        public void I32(int value) => writer.Write(value);

        public void Varint(int value)
        {
            uint rest = (uint)value;
            do
            {
                byte b = (byte)(rest & 0x7F);
                rest >>= 7;
                if (rest != 0)
                {
                    b |= 0x80;
                }
                writer.Write(b);
            }
            while (rest != 0);
        }

        public void VString(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value ?? "");
            Varint(bytes.Length);
            writer.Write(bytes);
        }

        public byte[] ToArray()
        {
            writer.Flush();
            return stream.ToArray();
        }
    }

    public class PacketReader
    {
        private readonly BinaryReader reader;

        public PacketReader(byte[] data) => reader = new BinaryReader(new MemoryStream(data));

        public byte U8() => reader.ReadByte();
        public uint U32() => reader.ReadUInt32();

        public int Varint()
        {
            int value = 0;
            int shift = 0;
            byte b;
            do
            {
                b = reader.ReadByte();
                value |= (b & 0x7F) << shift;
                shift += 7;
            }
            while ((b & 0x80) != 0 && shift < 35);
            return value;
        }

        public string VString()
        {
            int length = Varint();
            return Encoding.UTF8.GetString(reader.ReadBytes(length));
        }
    }
}

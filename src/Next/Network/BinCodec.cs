/*
 * Encodes outgoing client packets and decodes incoming server packets in a compact binary format
 * that starts with a one-byte packet id. The enter-world response carries the schema for the
 * session: for each entity type an ordered list of typed attributes, and an ordered list of RPCs
 * with typed parameters. The codec stores these tables, and every later entity update and RPC is
 * read or written against them, so decodeEnterWorldResponse must run before either. Entity updates
 * are deltas: the codec keeps a sorted uid list per entity type across calls, applies removals and
 * additions, then reads per-entity presence bits and per-attribute bitmasks in that sorted order.
 * The nested ByteBuffer wraps a MemoryStream with a BinaryReader or a BinaryWriter and adds varint
 * and length-prefixed UTF-8 string helpers.
 */
using System.Collections.Generic;
using System.IO;
using Next.Packets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Text;
using System.Linq;

namespace Next.Network
{
    public class BinCodec
    {
        /// <summary>
        /// Wire codes for attribute types. The enter-world response sends each code as a uint32
        /// that is cast straight to this enum, so member order fixes the numbering, from
        /// Uninitialized at 0 to Double at 15.
        /// </summary>
        private enum e_AttributeType
        {
            Uninitialized,
            Uint32,
            Int32,
            Float,
            String,
            Vector2,
            EntityType,
            ArrayVector2,
            ArrayUint32,
            Uint16,
            Uint8,
            Int16,
            Int8,
            Uint64,
            Int64,
            Double
        }
        
        /// <summary>
        /// Attribute lists keyed by entity-type id, kept in the order the server sent them. That
        /// order decides which bit of an entity's attribute mask maps to which attribute.
        /// </summary>
        private Dictionary<uint, List<AttributeInfo>> attributeMaps = new Dictionary<uint, List<AttributeInfo>>();
        /// <summary>
        /// Entity-type names keyed by the same id. decodeEntityUpdate throws when a block names an
        /// id that is missing here.
        /// </summary>
        private Dictionary<uint, string> entityTypeNames = new Dictionary<uint, string>(5);
        /// <summary>
        /// Entity-type ids in the order they arrived in the enter-world response.
        /// </summary>
        private List<uint> entityTypes = new List<uint>(5);

        /// <summary>
        /// RPCs in the order they were received. An RPC's position in this list is its index on the
        /// wire, which is how decodeRpc looks it up by number.
        /// </summary>
        private List<Rpc> rpcMaps = new List<Rpc>();
        /// <summary>
        /// The same RPC objects keyed by name, which encodeRpc uses to turn a request name into its
        /// wire index.
        /// </summary>
        private Dictionary<string, Rpc> rpcMapsByName = new Dictionary<string, Rpc>();
        
        /// <summary>
        /// Wire codes for RPC parameter types, sent as one byte and cast directly, so Uint32 is 0
        /// and String is 3. A code outside this range matches no switch case: encodeRpc writes
        /// nothing for that parameter and decodeRpcObject adds no entry for it.
        /// </summary>
        private enum e_ParameterType
        {
            Uint32,
            Int32,
            Float,
            String
        }
        
        /// <summary>
        /// The sorted order of all entities for ecah entity type.
        /// </summary>
        private Dictionary<uint, List<uint>> sortedUidsByType = new Dictionary<uint, List<uint>>(5);
        
        /// <summary>
        /// One RPC parameter. Its name is the key in the request body and in the response
        /// dictionary, and its type picks the wire encoding.
        /// </summary>
        private class RpcParameter
        {
            public string name;
            public e_ParameterType type;

            public override string ToString()
            {
                return $"RpcParameter->name: {name}, type: {type}";
            }
        }
        
        /// <summary>
        /// Schema entry for one RPC. When isArray is set, a response carries a uint16 count
        /// followed by that many parameter sets instead of a single set.
        /// </summary>
        private class Rpc
        {
            public string name;
            public List<RpcParameter> parameters;
            public uint index;
            public bool isArray;
            
            public override string ToString()
            {
                StringBuilder builder = new StringBuilder();

                builder.Append("Rpc->name:").Append(name);
                builder.Append(", index->").Append(index);
                builder.Append(", isArray->").Append(isArray);
                builder.Append(", params:[");
                foreach (RpcParameter param in parameters) {
                    builder.Append(param.ToString()).Append(", ");
                }
                builder.Append("]");
                return builder.ToString();
            }
        }
        
                
        /// <summary>
        /// Logs each byte as two lowercase hex digits, so the bytes 0x0A and 0xFF print as 0aff.
        /// </summary>
        private void dumpByteArray(e_PacketId id, byte[] bytes)
        {
            StringBuilder hex = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes) {
                hex.AppendFormat("{0:x2}", b);
            }
            UnityEngine.Debug.LogFormat("Hexdump for {0}: {1}", id.ToString(), hex.ToString());
        }
        
        /**
         * Makes a byte array from a string of hexadecimal digits.
         */
        public byte[] makeByteArray(string str)
        {
            // Each pair of characters becomes one byte, so "0aff" yields 0x0A and 0xFF. With an
            // odd-length string, the final Substring runs past the end and throws.
            byte[] buf = new byte[str.Length/2];
            int i = 0;
            int off = 0;
            while (i < str.Length) {
                string substr = str.Substring(i, 2);
                buf[off] = Convert.ToByte(substr, 16);
                i += 2;
                off += 1;
            }
            return buf;
        }
        
        /// <summary>
        /// One attribute of an entity type: the field name passed to Entity.fillField and the type
        /// that decides how many bytes are read for it.
        /// </summary>
        private class AttributeInfo
        {
            public string name;
            public e_AttributeType type;

            public override string ToString()
            {
                return string.Format("AttributeInfo->name: {0}, type: {1}-{2}", name, type, type.ToString());
            }
        }
        
        /// <summary>
        /// Scratch collections reused by decodeEntityUpdate: the removal set, the per-type absent
        /// bitmask bytes and one entity's attribute bitmask bytes. Each is cleared before use, so
        /// none keeps data between updates, but every call on this codec instance shares them.
        /// </summary>
        Dictionary<uint, int> TMPRemovedEntities = new Dictionary<uint, int>(20);
        List<byte> TMPAbsentEntitiesFlags = new List<byte>(10);
        List<byte> TMPFlags = new List<byte>(10);

        public BinCodec()
        {
        }

        /// <summary>
        /// Works either as a reader over a fixed array (created through wrap) or as a writer over a
        /// growing stream, never both. The unused one stays null, and capacity and offset test for
        /// that to pick a stream. BinaryReader and BinaryWriter use little-endian order, so
        /// multi-byte integers go out low byte first.
        /// </summary>
        private class ByteBuffer
        {
            private MemoryStream stream;
            private BinaryWriter writer;
            private BinaryReader reader;

            /// <summary>
            /// Scratch bytes for readVString. A string longer than the array replaces it with a
            /// larger one, so it grows to fit the longest string seen.
            /// </summary>
            private byte[] TMP_STRING = new byte[1024];
            
            /// <summary>
            /// Read-mode constructor, reachable only through wrap; writer stays null in this mode.
            /// </summary>
            private ByteBuffer(byte[] data)
            {
                stream = new MemoryStream(data);
                reader = new BinaryReader(stream);
            }
            
            public ByteBuffer()
            {
                stream = new MemoryStream();
                writer = new BinaryWriter(stream);
            }
            
            public static ByteBuffer wrap(byte[] data)
            {
                ByteBuffer buffer = new ByteBuffer(data);
                return buffer;
            }

            public byte readUint8()
            {
                return reader.ReadByte();
            }

            public SByte readInt8()
            {
                return reader.ReadSByte();
            }

            public ushort readUint16()
            {
                return reader.ReadUInt16();
            }

            public Int16 readInt16()
            {
                return reader.ReadInt16();
            }

            public UInt64 readUint64()
            {
                return reader.ReadUInt64();
            }

            public Int64 readInt64()
            {
                return reader.ReadInt64();
            }

            public UInt32 readUint32()
            {
                return reader.ReadUInt32();
            }

            public Int32 readInt32()
            {
                return reader.ReadInt32();
            }

            public double readDouble()
            {
                return reader.ReadDouble();
            }

            /// <summary>
            /// Reads a base-128 varint: each byte gives 7 bits, lowest group first, and a set top
            /// bit means another byte follows. For the bytes 0xAC 0x02, the first adds 0x2C and
            /// continues, and the second adds 2 shifted left by 7, giving 300. A sixth byte throws.
            /// The fifth group is shifted by 28, so its high bits drop off or land in the sign bit,
            /// which lets writeVarint32's five-byte form of -1 read back as -1.
            /// </summary>
            public Int32 readVarint32()
            {
                bool more = false;
                int iteration = 0;
                int val = 0;
                
                do {
                    byte b = this.readUint8();
                    more = (b & 0x80) != 0;
                    byte chunk = (byte) (b & 0x7F);
                    val |= (chunk << (iteration * 7));
                    ++iteration;
                    if (iteration > 5) {
                        throw new Exception("iteration too large: "+iteration);
                    }
                } while (more);


                return val;
            }

            public void writeUint8(byte val)
            {
                writer.Write(val);
            }

            public void writeInt8(SByte val)
            {
                writer.Write(val);
            }

            public void writeUint16(ushort val)
            {
                writer.Write(val);
            }

            public void writeInt16(Int16 val)
            {
                writer.Write(val);
            }

            public void writeUint32(UInt32 val)
            {
                writer.Write(val);
            }

            public void writeInt32(Int32 val)
            {
                writer.Write(val);
            }

            /// <summary>
            /// Writes the value's unsigned 32-bit pattern 7 bits per byte, lowest group first,
            /// setting 0x80 on every byte except the last. 300 gives 0xAC 0x02, and 0 still writes
            /// one byte. A negative number such as -1 always takes five bytes, because the cast
            /// keeps the sign bits.
            /// </summary>
            public void writeVarint32(Int32 val)
            {
                UInt32 val_ = (UInt32) val;
                do {
                    byte b = (byte) val_;
                    b &= 0x7f;
                    val_ >>= 7;
                    bool more = (val_ != 0);
                    if (more) {
                        b |= 0x80;
                    }
                    this.writeUint8(b);
                } while (val_ != 0);
            }

            /// <summary>
            /// Reads a varint byte length, then that many UTF-8 bytes. Before reading, it rejects a
            /// negative length and any length larger than the bytes left in the stream, so a bad
            /// length throws before the scratch array is resized.
            /// </summary>
            public string readVString()
            {
                int len = this.readVarint32();

                if (len < 0) {
                    throw new Exception("invalid string length: " + len);
                }

                if (len > reader.BaseStream.Length - reader.BaseStream.Position) {
                    throw new EndOfStreamException("string length exceeds remaining data: " + len);
                }

                if (TMP_STRING.Length < len) {
                    TMP_STRING = new byte[len];
                }

                // GetString copies the bytes into a new string, so reusing the scratch array
                // across calls does not change strings already returned.
                byte[] buffer = TMP_STRING;
                
                for (int i = 0; i < len; i++) {
                    buffer[i] = this.readUint8();
                }

                return System.Text.Encoding.UTF8.GetString(buffer, 0, len);
            }
            
            /// <summary>
            /// The prefix is the UTF-8 byte count, not the character count, so "é" writes a length
            /// of 2 followed by two bytes.
            /// </summary>
            public void writeVString(string val)
            {
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(val);
                int length = bytes.Length;
                
                this.writeVarint32(length);

                for (int i = 0; i < length; i++) {
                    this.writeUint8(bytes[i]);
                }
            }

            /// <summary>
            /// True while unread bytes remain. decodeEntityUpdate relies on this to read
            /// entity-type blocks until the packet ends.
            /// </summary>
            public bool remaining()
            {
                return reader.BaseStream.Position < reader.BaseStream.Length;
            }

            /// <summary>
            /// In read mode this is the length of the whole wrapped array, including bytes already
            /// consumed; decodeEntityUpdate reports it as the packet size.
            /// </summary>
            public long capacity()
            {
                if (reader != null) {
                    return reader.BaseStream.Length;
                }

                return writer.BaseStream.Length;
            }

            public long offset()
            {
                if (reader != null) {
                    return reader.BaseStream.Position;
                }

                return writer.BaseStream.Position;
            }
            
            /// <summary>
            /// MemoryStream.ToArray copies the whole content regardless of the current position,
            /// which gives the complete encoded packet.
            /// </summary>
            public byte[] ToArray() {
                return this.stream.ToArray();
            }
        }

        /// <summary>
        /// Writes the packet id byte, then the body for that id. The item is cast with as, so an
        /// object of the wrong type reaches the encoder as null. An id with no case here writes
        /// nothing, and an empty array is returned.
        /// </summary>
        public byte[] encode(e_PacketId name, NetworkMessagePackets item)
        {
            ByteBuffer buffer = new ByteBuffer();

            switch(name)
            {
                case e_PacketId.PACKET_ENTER_WORLD:
                    buffer.writeUint8((byte)e_PacketId.PACKET_ENTER_WORLD);
                    this.encodeEnterWorld(buffer, item as EnterWorldRequest);
                    break;
                case e_PacketId.PACKET_INPUT:
                    buffer.writeUint8((byte)e_PacketId.PACKET_INPUT);
                    this.encodeInput(buffer, item as InputRequest);
                    break;
                case e_PacketId.PACKET_PING:
                    buffer.writeUint8((byte)e_PacketId.PACKET_PING);
                    this.encodePing(buffer, item as PingRequest);
                    break;
                case e_PacketId.PACKET_RPC:
                    buffer.writeUint8((byte)e_PacketId.PACKET_RPC);
                    this.encodeRpc( buffer, item as RpcRequest );
                    break;
            }
            
            return buffer.ToArray();
        }
        
        /// <summary>
        /// Reads the first byte as the packet id and dispatches on it. An id with no case still
        /// returns a bare NetworkMessagePackets with only opcode set.
        /// </summary>
        public NetworkMessagePackets decode(byte[] data)
        {
            ByteBuffer buffer = ByteBuffer.wrap(data);
            e_PacketId id = (e_PacketId) buffer.readUint8();
            NetworkMessagePackets packet = new NetworkMessagePackets();
            
            switch(id)
            {
                case e_PacketId.PACKET_ENTER_WORLD:
                    packet = this.decodeEnterWorldResponse(buffer);
                    break;
                case e_PacketId.PACKET_ENTITY_UPDATE:
                    packet = this.decodeEntityUpdate(buffer);
                    break;
                case e_PacketId.PACKET_PING:
                    packet = this.decodePing(buffer);
                    break;
                case e_PacketId.PACKET_RPC:
                    packet = this.decodeRpc(buffer);
                    break;
            }
            
            // opcode is set after decoding, so every result, including the bare fallback, carries
            // the id read from the wire, which BinNetworkAdapter uses as the dispatch key.
            packet.opcode = id; 
            
            return packet;
        }
        
        /// <summary>
        /// Reads fixed fields in this order: the handshake (stored as allowed), uid, starting tick,
        /// tick rate, effective tick rate, player count, max players, chat channel, display name
        /// and four int32 bounds, then the schema. Reading any field out of order shifts every
        /// later one, so the sequence must match the sender exactly.
        /// </summary>
        private EnterWorldRespond decodeEnterWorldResponse(ByteBuffer buffer)
        {
            UnityEngine.Debug.Log("EnterWorldRespond");
            EnterWorldRespond re = new EnterWorldRespond();
            
            uint handshake = buffer.readUint32();
            uint uid = buffer.readUint32();
            uint startingTick = buffer.readUint32();
            re.allowed = handshake;
            re.uid = uid;
            re.startingTick = startingTick;
            re.tickRate = buffer.readUint32();
            re.effectiveTickRate = buffer.readUint32();
            re.players = buffer.readUint32();
            re.maxPlayers = buffer.readUint32();
            re.chatChannel = buffer.readUint32();
            re.effectiveDisplayName = safeReadVString(buffer);
            UnityEngine.Debug.Log("effectiveDisplayName: " + re.effectiveDisplayName);
            re.x1 = buffer.readInt32();
            re.y1 = buffer.readInt32();
            re.x2 = buffer.readInt32();
            re.y2 = buffer.readInt32();
            uint numAttributeMaps = buffer.readUint32();

            // The schema is replaced, not merged, so entity types and RPCs from an earlier session
            // are dropped.
            attributeMaps.Clear();
            entityTypeNames.Clear();
            entityTypes.Clear();
            
            // Each entity type is sent as a uint32 id, a name string and a uint32 attribute count,
            // then a name and a uint32 type code for each attribute. The attribute order is kept
            // as sent, because bit j of an entity's attribute mask refers to entry j.
            for (int i = 0; i < numAttributeMaps; i++) {
                List<AttributeInfo> attributes = new List<AttributeInfo>();
                uint iota = buffer.readUint32();
                string name = buffer.readVString();
                uint numAttributes = buffer.readUint32();
                
                for (int j = 0; j < numAttributes; j++) {
                    string attributeName = buffer.readVString();
                    uint attributeType = buffer.readUint32();

                    AttributeInfo info = new AttributeInfo();
                    info.name = attributeName;
                    info.type = (e_AttributeType) attributeType;
                    
                    attributes.Add(info);
                }
                
                // Every type in the new schema also gets a fresh, empty uid list in
                // sortedUidsByType, so entity tracking for that type starts over.
                attributeMaps[iota] = attributes;
                entityTypeNames[iota] = name;
                entityTypes.Add(iota);
                
                // cache
                sortedUidsByType[iota] = new List<uint>(20);
            }
            
            uint numRPCs = buffer.readUint32();

            rpcMaps.Clear();
            rpcMapsByName.Clear();
            
            // Each RPC is sent as a name, a one-byte argument count and a one-byte array flag,
            // then a name and a one-byte type for each parameter. The index is the list count
            // before adding, so the first RPC is 0, the second is 1, and so on.
            for (int i = 0; i < numRPCs; i++) {
                string rpcName = buffer.readVString();
                byte numArgs = buffer.readUint8();
                bool isArray = buffer.readUint8() != 0;

                List<RpcParameter> params_ = new List<RpcParameter>();

                for (int j = 0; j < numArgs; j++) {
                    var name = buffer.readVString();
                    var type = buffer.readUint8();

                    RpcParameter param = new RpcParameter();
                    param.name = name;
                    param.type = (e_ParameterType) type;
                    params_.Add(param);
                }

                Rpc rpc = new Rpc();
                rpc.name = rpcName;
                rpc.parameters = params_;
                rpc.isArray = isArray;
                rpc.index = (uint)rpcMaps.Count;
                    
                rpcMaps.Add(rpc);
                
                // A repeated name overwrites the earlier entry here, so encodeRpc uses the later
                // index while rpcMaps keeps both.
                rpcMapsByName[rpcName] = rpc;
            }

            return re;
        }

        /// <summary>
        /// Applies a delta to the persistent per-type uid lists, then reads entity data. The layout
        /// is a uint32 tick, a varint count of removed uids with one uint32 each, and a varint
        /// count of creation groups, each holding a varint count, a uint32 type id and that many
        /// uids. Type blocks then follow until the buffer ends. The returned dictionary holds only
        /// entities covered by this packet's blocks, with fields set only for attributes the packet
        /// flagged.
        /// </summary>
        private EntityUpdate decodeEntityUpdate(ByteBuffer buffer)
        {
            uint tick = buffer.readUint32();
            Dictionary<uint, Entity> entities = new Dictionary<uint, Entity>(50);

            TMPRemovedEntities.Clear();
            int numRemovalGroups = buffer.readVarint32();
            for (int g = 0; g < numRemovalGroups; g++) {
                uint uid = buffer.readUint32();
                // Dictionary.Add throws ArgumentException if the same uid is listed twice for
                // removal.
                TMPRemovedEntities.Add(uid, 1);
            }

            int groups = buffer.readVarint32();
            for (int g = 0; g < groups; g++) {
                int count = buffer.readVarint32();
                uint iota = buffer.readUint32();
                // A type id missing from either dictionary makes the indexer throw
                // KeyNotFoundException.
                string type = entityTypeNames[iota];
                List<uint> sortedUids = sortedUidsByType[iota];
                for (int i = 0; i < count; i++) {
                    uint uid = buffer.readUint32();
                    // New uids are appended unsorted; the pass below sorts them.
                    sortedUids.Add(uid);
                }
            }
            
            // 1) Remove removed entities
            // 2) Sort entities in each group wrt ID
            
            foreach (KeyValuePair<uint, List<uint>> entry in this.sortedUidsByType) {
                // Removal walks backwards so that RemoveAt does not shift entries that are still
                // to be checked. Sorting afterwards gives ascending uid order, which must match
                // the sender's order, because the bit positions in each type block index into it.
                List<uint> sortedUids = entry.Value;

                for (int i = sortedUids.Count - 1; i >= 0; i--) {
                    if (TMPRemovedEntities.ContainsKey(sortedUids[i])) {
                        sortedUids.RemoveAt(i);
                    }
                }

                sortedUids.Sort();
            }
            
            // Each block holds a uint32 type id and one absent bit per known entity of that type,
            // then the attribute mask and flagged values for every entity not marked absent.
            while (buffer.remaining()) {
                uint iota = buffer.readUint32();

                if (!this.entityTypeNames.ContainsKey(iota)) {
                    throw new Exception("Entity type is not in entityTypeNames: "+iota);
                }

                string entityType = this.entityTypeNames[iota];
                
                if (!this.attributeMaps.ContainsKey(iota)) {
                    throw new Exception("Entity type is not in attribute map: "+iota);
                }

                TMPAbsentEntitiesFlags.Clear();
                List<uint> sortedUids = this.sortedUidsByType[iota];
                // One bit per entity, rounded up to whole bytes. Ten entities need (10 + 7) / 8 =
                // 2 bytes, and entity 9 is byte 1, bit 1.
                int numAbsentEntitiesFlags = (sortedUids.Count + 7) / 8;
                for (int i = 0; i < numAbsentEntitiesFlags; i++) {
                    TMPAbsentEntitiesFlags.Add(buffer.readUint8());
                }

                List<AttributeInfo> attributeInfo = this.attributeMaps[iota];
                var numAttributesFlags = (attributeInfo.Count + 7) / 8;
                
                for (int i = 0; i < sortedUids.Count; i++) {
                    Entity entity = new Entity();
                    TMPFlags.Clear();
                    
                    entity.uid = sortedUids[i];
                    
                    // A set absent bit adds the entity with only its uid and reads nothing else
                    // for it, not even an attribute mask.
                    if ((TMPAbsentEntitiesFlags[i/8] & (1 << (i&7))) != 0) {
                        entities[entity.uid.Value] = entity;
                        continue;
                    }
                    
                    // The same rounding applies to attributes: 9 attributes give 2 mask bytes, and
                    // attribute 8 is bit 0 of the second byte.
                    for (int j = 0; j < numAttributesFlags; j++) {
                        TMPFlags.Add(buffer.readUint8());
                    }

                    for (int j = 0; j < attributeInfo.Count; j++) {
                        AttributeInfo info = attributeInfo[j];

                        var flags_ = j / 8;
                        var flags_idx = j % 8;
                        if ((TMPFlags[flags_] & (1 << flags_idx)) != 0) {
                            switch (info.type) {
                                case e_AttributeType.Uint32: {
                                    entity.fillField(info.name, buffer.readUint32());
                                    break;
                                }
                                
                                case e_AttributeType.Int32: {
                                    entity.fillField(info.name, buffer.readInt32());
                                    break;
                                }
                                
                                case e_AttributeType.Float: {
                                    // Floats travel as int32 hundredths, so 1234 on the wire
                                    // becomes 12.34.
                                    entity.fillField(info.name, buffer.readInt32() / 100f);
                                    break;
                                }

                                case e_AttributeType.String: {
                                    entity.fillField(info.name, this.safeReadVString(buffer));
                                    break;
                                }
                                
                                case e_AttributeType.Vector2: {
                                    // Both coordinates are int32 hundredths, so -250 and 75 give a
                                    // position of (-2.5, 0.75).
                                    double x = (double) buffer.readInt32() / 100;
                                    double y = (double) buffer.readInt32() / 100;
                                    Position r = new Position();
                                    r.x = x;
                                    r.y = y;
                                    entity.fillField(info.name, r);

                                    break;
                                }
                                
                                case e_AttributeType.EntityType: {
                                    // A flagged EntityType attribute throws and aborts the whole
                                    // packet.
                                    throw new Exception("This should not be being transferred");
                                }

                                case e_AttributeType.ArrayVector2: {
                                    // The array length is a plain int32, not a varint, and each
                                    // element is an x,y pair of hundredths.
                                    int len = buffer.readInt32();
                                    List<Position> al = new List<Position>();
                                    for (int k = 0; k < len; k++) {
                                        double x = ((double) buffer.readInt32()) / 100;
                                        double y = ((double) buffer.readInt32()) / 100;
                                        Position r = new Position();
                                        r.x = x;
                                        r.y = y;
                                        al.Add(r);
                                    }
                                    entity.fillField(info.name, al);

                                    break;
                                }

                                case e_AttributeType.ArrayUint32: {
                                    // Elements are read with readInt32 and kept as a List<int>.
                                    int len = buffer.readInt32();
                                    List<int> al = new List<int>();
                                    for (int k = 0; k < len; ++k) {
                                        int r = buffer.readInt32();
                                        al.Add(r);
                                    }
                                    entity.fillField(info.name, al);
                                    break;
                                }
                                
                                case e_AttributeType.Uint16: {
                                    entity.fillField(info.name, buffer.readUint16());
                                    break;
                                }
                                
                                case e_AttributeType.Uint8: {
                                    entity.fillField(info.name, buffer.readUint8());
                                    break;
                                }
                                
                                case e_AttributeType.Int16: {
                                    entity.fillField(info.name, buffer.readInt16());
                                    break;
                                }
                                
                                case e_AttributeType.Int8: {
                                    entity.fillField(info.name, buffer.readInt8());
                                    break;
                                }
                                
                                case e_AttributeType.Uint64: {
                                    entity.fillField(info.name, buffer.readUint64());
                                    break;
                                }
                                
                                case e_AttributeType.Int64: {
                                    entity.fillField(info.name, buffer.readInt64());
                                    break;
                                }

                                case e_AttributeType.Double: {
                                    entity.fillField(info.name, buffer.readDouble());
                                    break;
                                }
                                
                                // Uninitialized, or any code beyond Double, lands here and throws.
                                default: {
                                    throw new Exception("Unsupported attribute type: "+info.type);
                                }
                            }
                        } else {
                            // NOOP. Do not set fields - field not changed.
                        }
                    }

                    // Entities are stored by uid, so a uid that appears in two blocks keeps the
                    // later entity.
                    entities[entity.uid.Value] = entity;
                }
            }
            
	        // byteSize is the length of the whole packet, including the id byte that decode read.
	        return new EntityUpdate() {
                tick = tick, 
                entities = entities, 
                byteSize = buffer.capacity()};
        }

        /// <summary>
        /// A ping response has no body beyond its id byte.
        /// </summary>
        private PingRespond decodePing(ByteBuffer buffer) {
            return new PingRespond();
        }
        
        /// <summary>
        /// Writes the uint32 wire index, then each parameter's value from item.body, following the
        /// schema's order rather than the body's. Body entries that are not in the schema are not
        /// written. An unknown RPC name throws after only the packet id byte has been written.
        /// </summary>
        private void encodeRpc(ByteBuffer buffer, RpcRequest item)
        {
            if (!rpcMapsByName.ContainsKey(item.name)) {
                throw new Exception("RPC not in map: "+item.name);
            }

            Rpc rpc = rpcMapsByName[item.name];
            
            buffer.writeUint32(rpc.index);
            
            for (int i = 0; i < rpc.parameters.Count; i++) {
                var value = item.body[rpc.parameters[i].name];

                switch(rpc.parameters[i].type)
                {
                    case e_ParameterType.Float: {
                        // Floats are scaled by 100 and floored, so 1.239 goes out as 123 and
                        // decodes as 1.23.
                        buffer.writeInt32((int)System.Math.Floor((float)value * 100));
                        break;
                    }

                    case e_ParameterType.Int32:
                    {
                        buffer.writeInt32((int) value);
                        break;
                    }

                    case e_ParameterType.String:
                    {
                        buffer.writeVString((string) value);
                        break;
                    }

                    case e_ParameterType.Uint32:
                    {
                        buffer.writeUint32((uint) value);
                        break;
                    }
                }
            }
        }
        
        /// <summary>
        /// Reads one value per parameter, in schema order, into a dictionary keyed by parameter
        /// name; a Float comes back as hundredths divided by 100. Dictionary.Add throws if two
        /// parameters share a name.
        /// </summary>
        private Dictionary<string, object> decodeRpcObject(ByteBuffer buffer, List<RpcParameter> parameters)
        {
            Dictionary<string, object> returnValue = new Dictionary<string, object>();

            foreach (RpcParameter param in parameters)
            {
                switch(param.type)
                {
                    case e_ParameterType.Uint32:
                    {
                        returnValue.Add(param.name, buffer.readUint32());
                        break;
                    }

                    case e_ParameterType.Int32:
                    {
                        returnValue.Add(param.name, buffer.readInt32());
                        break;
                    }

                    case e_ParameterType.Float:
                    {
                        returnValue.Add(param.name, buffer.readInt32()/100f);
                        break;
                    }

                    case e_ParameterType.String:
                    {
                        returnValue.Add(param.name, this.safeReadVString(buffer));
                        break;
                    }
                };
            }
            
            return returnValue;
        }

        private RpcRespond decodeRpc(ByteBuffer buffer)
        {
            // The id is checked against the table size before indexing, so an id outside the
            // current schema throws with its value.
            uint id = buffer.readUint32();
            if (id >= (uint)rpcMaps.Count) {
                throw new Exception("RPC not in map: " + id);
            }
            Rpc rpc = rpcMaps[(int)id];
            
            RpcRespond re = new RpcRespond();
            re.name = rpc.name;

            if (!rpc.isArray)
            {
                re.response = decodeRpcObject( buffer, rpc.parameters );
            }
            else
            {
                // Array responses carry a uint16 element count, which limits them to 65535 sets; a
                // count of 0 gives an empty array.
                ushort length = buffer.readUint16();
                Dictionary<string, object>[] tempArray = new Dictionary<string, object>[length];

                for (ushort i = 0; i < length; i++)
                {
                    tempArray[i] = decodeRpcObject( buffer, rpc.parameters );
                }

                re.response = tempArray;
            }

            return re;
        }

        private string safeReadVString(ByteBuffer buffer)
        {
            return buffer.readVString();
        }
        
        private void encodeEnterWorld(ByteBuffer buffer, EnterWorldRequest item)
        {
            // The body is only the display name, as a length-prefixed UTF-8 string.
            buffer.writeVString(item.displayName);
        }

        private void encodeInput(ByteBuffer buffer, InputRequest item)
        {
            // Input is sent as indented JSON text inside a varint-prefixed string, with null
            // members left out.
            string target = JsonConvert.SerializeObject(item, Formatting.Indented,
                new JsonSerializerSettings {
                    NullValueHandling = NullValueHandling.Ignore
                });
            
            buffer.writeVString(target);
        }
        
        private void encodePing(ByteBuffer buffer, PingRequest item)
        {
            // The ping body is a single zero byte after the id.
            buffer.writeUint8(0);
        }
    }
}

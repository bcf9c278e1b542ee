/*
 * Builds byte packets with Packet, laid out as the server writes them, and decodes them with one
 * BinCodec. The codec must first read an enter-world reply, because the entity-type and RPC tables
 * in that reply are what later entity updates and RPCs are read against. The tests cover every
 * attribute type, absent-field flags, removed uids, unknown types and RPCs, RPC arrays, request
 * encoding and Entity's field filling.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Next.Network;
using Next.Packets;
using Xunit;

/// <summary>
/// BinCodec against bytes written as the server writes them, and the entity fields it fills.
/// </summary>
public class CodecTests
{
    /// <summary>
    /// Names and type codes pair by index, and the reply lists them in this order.
    /// </summary>
    private static readonly string[] attributes = {
        "position", "name", "yaw", "timeDead", "health", "type", "aimingYaw", "level", "score", "kills", "dots", "path", "ids", "reward" };
    private static readonly int[] types = { 5, 4, 2, 3, 9, 10, 11, 12, 13, 14, 1, 7, 8, 15 };

    /// <summary>
    /// A codec that has read an enter-world reply with one entity type holding every attribute
    /// type, an array RPC and a plain one.
    /// </summary>
    private static BinCodec Codec()
    {
        // The reply holds eight header words, the display name and four signed ints. Next comes
        // one entity type named Thing with its attribute list. Last come two RPCs: Leaderboard,
        // decoded as rows of uid, name and positionX, and Login, encoded with a token.
        Packet reply = new Packet(e_PacketId.PACKET_ENTER_WORLD);
        foreach (uint value in new uint[] { 1, 7, 100, 20, 20, 1, 50, 0 })
        {
            reply.U32(value);
        }
        reply.Str("Me").I32(0).I32(0).I32(5000).I32(5000).U32(1).U32(1).Str("Thing").U32((uint)attributes.Length);
        for (int i = 0; i < attributes.Length; i++)
        {
            reply.Str(attributes[i]).U32((uint)types[i]);
        }
        reply.U32(2).Str("Leaderboard").U8(3).U8(1).Str("uid").U8(0).Str("name").U8(3).Str("positionX").U8(2)
            .Str("Login").U8(1).U8(0).Str("token").U8(3);
        var codec = new BinCodec();
        var respond = (EnterWorldRespond)codec.decode(reply.Bytes());
        Assert.Equal(e_PacketId.PACKET_ENTER_WORLD, respond.opcode);
        Assert.Equal(new object[] { 1u, 7u, 20u, "Me", 5000 }, new object[] { respond.allowed, respond.uid, respond.tickRate, respond.effectiveDisplayName, respond.x2 });
        return codec;
    }

    [Fact]
    public void EntityUpdateReadsEveryAttributeTypeAbsentFlagsAndRemovedUids()
    {
        BinCodec codec = Codec();
        Packet update = new Packet(e_PacketId.PACKET_ENTITY_UPDATE).U32(100).Varint(0).Varint(1).Varint(2).U32(1).U32(9).U32(7)
            .U32(1).U8(0b10).U8(0xff).U8(0x3f)
            .I32(150).I32(-275).Str("Spinner").I32(-90).I32(1234).U16(65535).U8(200).I16(-3).I8(4)
            .U64(300).I64(12).U32(8).I32(1).I32(100).I32(200).I32(2).I32(5).I32(6).F64(2.5);
        // Fixed-point fields come back divided by 100: position 150 and −275 become 1.5 and −2.75,
        // and timeDead 1234 becomes 12.34.
        var first = (EntityUpdate)codec.decode(update.Bytes());

        Assert.Equal(100u, first.tick);
        Entity entity = first.entities[7];
        Assert.Equal(new object[] { 1.5, -2.75, "Spinner", -90, 12.34f, 65535u, (byte)200, -3, 4u, 300u, 12u, 8u },
            new object[] { entity.position.x, entity.position.y, entity.name, entity.yaw, entity.timeDead, entity.health,
                entity.type, entity.aimingYaw, entity.level, entity.score, entity.kills, entity.dots });
        Assert.Equal(2.5f, entity.reward);
        // Entity 9 carries no name in this update, so name reads null.
        Assert.Null(first.entities[9].name);

        // The second update removes uid 9 and keeps 7, with its position flagged absent, so that
        // position reads null.
        var second = (EntityUpdate)codec.decode(new Packet(e_PacketId.PACKET_ENTITY_UPDATE).U32(101).Varint(1).U32(9).Varint(0)
            .U32(1).U8(0b1).Bytes());
        Assert.Equal(new[] { 7u }, second.entities.Keys);
        Assert.Null(second.entities[7].position);
    }

    [Fact]
    public void UnknownEntityTypeOrRpcThrows()
    {
        BinCodec codec = Codec();
        // Each of these throws: an entity type id the enter-world table never declared, an RPC
        // index past the two declared, and encoding an RPC name that is not in the table.
        Assert.Throws<Exception>(() => codec.decode(new Packet(e_PacketId.PACKET_ENTITY_UPDATE).U32(1).Varint(0).Varint(0).U32(4).Bytes()));
        Assert.Throws<Exception>(() => codec.decode(new Packet(e_PacketId.PACKET_RPC).U32(2).Bytes()));
        Assert.Throws<Exception>(() => codec.encode(e_PacketId.PACKET_RPC, new RpcRequest { name = "Dead" }));
    }

    [Fact]
    public void RpcArraysDecodeAndRpcRequestsEncodeByTheTable()
    {
        BinCodec codec = Codec();
        // Index 0 is Leaderboard, and two rows follow. positionX comes back divided by 100, so
        // 1250 and −50 become 12.5 and −0.5.
        var rpc = (RpcRespond)codec.decode(new Packet(e_PacketId.PACKET_RPC).U32(0).U16(2)
            .U32(3).Str("A").I32(1250).U32(4).Str("B").I32(-50).Bytes());
        var rows = (Dictionary<string, object>[])rpc.response;
        Assert.Equal("Leaderboard", rpc.name);
        Assert.Equal(new object[] { 3u, "A", 12.5f, 4u, "B", -0.5f },
            new[] { rows[0]["uid"], rows[0]["name"], rows[0]["positionX"], rows[1]["uid"], rows[1]["name"], rows[1]["positionX"] });

        // Login encodes as its table index 1 followed by the token string. An input packet is the
        // id byte followed by JSON that holds only the fields set.
        byte[] login = codec.encode(e_PacketId.PACKET_RPC, new RpcRequest { name = "Login", body = new Dictionary<string, object> { { "token", "abc" } } });
        Assert.Equal(new Packet(e_PacketId.PACKET_RPC).U32(1).Str("abc").Bytes(), login);
        byte[] input = codec.encode(e_PacketId.PACKET_INPUT, new InputRequest { mouseMoved = 90 });
        Assert.Equal((byte)e_PacketId.PACKET_INPUT, input[0]);
        Assert.DoesNotContain("mouseDown", Encoding.UTF8.GetString(input));
        Assert.Contains("\"mouseMoved\": 90", Encoding.UTF8.GetString(input));
    }

    [Fact]
    public void FillFieldConvertsByNameAndFillMissFieldKeepsWhatWasSent()
    {
        var entity = new Entity();
        // Values convert to the field's type by name: a long goes into the int yaw, and a byte
        // into the uint dots. Unknown names are ignored, while −1 into uid and 256 into type
        // overflow.
        entity.fillField("yaw", 270L);
        entity.fillField("dots", (byte)3);
        entity.fillField("unknown", 1);
        Assert.Throws<OverflowException>(() => entity.fillField("uid", -1));
        Assert.Throws<OverflowException>(() => entity.fillField("type", 256));
        Assert.Equal(270, entity.yaw);

        var last = new Entity { uid = 5, name = "Old", dots = 9, invincible = 1, position = new Position { x = 1 } };
        // FillMissField copies from the previous entity only what this one lacks. Uid, name,
        // invincible and position come over, but dots keeps its own 3.
        entity.FillMissField(last);
        Assert.Equal(new object[] { 5u, "Old", 3u, 1u, 1.0 }, new object[] { entity.uid, entity.name, entity.dots, entity.invincible, entity.position.x });
    }
}

using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Next.EntityPkg;
using Next.Network;
using Next.Packets;
using Next.UI;
using UnityEngine;

/// <summary>
/// A network whose packets come from the test: what the game sends is kept (as a copy, since the
/// input request is reused), and what the test hands it is dispatched as BinNetworkAdapter
/// dispatches decoded packets.
/// </summary>
public class TestNetwork : NetworkAdapter
{
    public List<NetworkMessagePackets> sent = new List<NetworkMessagePackets>();

    public override void Connect(ConnectionOptions options)
    {
    }

    public override void Disconnect()
    {
    }

    public override void Reconnect()
    {
    }

    public override long GetPing()
    {
        return 0;
    }

    protected override void SendPacket(e_PacketId id, NetworkMessagePackets data)
    {
        sent.Add((NetworkMessagePackets)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(data), data.GetType()));
    }

    public void Receive(e_PacketId id, NetworkMessagePackets packet)
    {
        packet.opcode = id;
        dispatcher.Dispatch(id.ToString(), packet);
    }

    /// <summary>
    /// A game wired as Game.Init wires it, on this network, with views from TestModelLoader.
    /// </summary>
    public static TestNetwork NewGame(TestModelLoader loader = null)
    {
        var game = new Next.Game.Game();
        var network = new TestNetwork();
        game.network = network;
        game.renderer = new Next.Renderer.Renderer();
        game.world = new Next.Game.World();
        game.inputManager = new Next.Input.InputManager();
        game.inputPacketCreator = new Next.Input.InputPacketCreator();
        game.inputPacketScheduler = new Next.Input.InputPacketScheduler();
        game.world.Init();
        game.inputPacketCreator.Start();
        game.inputPacketScheduler.Start();
        game.SetModelLoader(loader ?? new TestModelLoader());
        return network;
    }

    /// <summary>
    /// Runs frames of 50 ms through the game's renderer.
    /// </summary>
    public static void Advance(int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            EngineLoop.RunFrame(0.05f);
            Next.Game.Game.currentGame.Update();
        }
    }
}

/// <summary>
/// Views for the world without a scene: one object per loaded model, and the models removed.
/// </summary>
public class TestModelLoader : IModelLoader
{
    public List<NetworkModel> removed = new List<NetworkModel>();

    public NetworkModel LoadModel(string modelName, Entity data)
    {
        NetworkModel model = new GameObject(modelName).AddComponent<NetworkModel>();
        model.modelName = modelName;
        return model;
    }

    public void RemoveModel(NetworkModel model)
    {
        removed.Add(model);
    }
}

/// <summary>
/// Bytes as the server writes them: little-endian, LEB128 varints, strings as a varint length
/// and UTF-8.
/// </summary>
public class Packet
{
    private MemoryStream stream = new MemoryStream();
    private BinaryWriter writer;

    public Packet(e_PacketId id)
    {
        writer = new BinaryWriter(stream);
        writer.Write((byte)id);
    }

    public Packet U8(int value) { writer.Write((byte)value); return this; }
    public Packet I8(int value) { writer.Write((sbyte)value); return this; }
    public Packet U16(int value) { writer.Write((ushort)value); return this; }
    public Packet I16(int value) { writer.Write((short)value); return this; }
    public Packet U32(uint value) { writer.Write(value); return this; }
    public Packet I32(int value) { writer.Write(value); return this; }
    public Packet U64(ulong value) { writer.Write(value); return this; }
    public Packet I64(long value) { writer.Write(value); return this; }
    public Packet F64(double value) { writer.Write(value); return this; }

    public Packet Varint(int value)
    {
        do
        {
            byte b = (byte)(value & 0x7f);
            value >>= 7;
            writer.Write((byte)(value != 0 ? b | 0x80 : b));
        }
        while (value != 0);
        return this;
    }

    public Packet Str(string value)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(value);
        Varint(bytes.Length);
        writer.Write(bytes);
        return this;
    }

    public byte[] Bytes()
    {
        return stream.ToArray();
    }
}

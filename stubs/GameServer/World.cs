// Stand-in for the game's world server, which can't be had: one arena of spinning tops, dots and a
// whirlpool, simulated 20 times a second and replicated to each connection as delta updates.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text.Json;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace GameServer
{
    public class Entity
    {
        public uint Uid;
        public EntityType Type;
        public double X;
        public double Y;
        public int Yaw;
        public string Name = "";
        public uint Dots;
        public uint TextureId = 1;
        public uint Invincible;
        public uint Dead;
        public uint WhirlPoolTick;
        public uint AnimationDeadTick;

        /// <summary>The attribute values in the type's order, as they go on the wire.</summary>
        public object[] Values()
        {
            (int, int) position = ((int)Math.Round(X * 100), (int)Math.Round(Y * 100));
            if (Type != Schema.Player)
            {
                return new object[] { Type.Name, Type.EntityClass, position, Yaw };
            }
            return new object[]
            {
                Type.Name, Type.EntityClass, position, Yaw, Name, Dots, TextureId, Invincible, Dead,
                WhirlPoolTick, AnimationDeadTick,
            };
        }
    }

    public class Connection
    {
        public Entity Player;
        public string UserKey;
        public bool Moving;
        public bool Boosting;
        public uint InvincibleUntil;

        /// <summary>Uids this connection knows, with their type and the values last sent.</summary>
        public readonly Dictionary<uint, (EntityType Type, object[] Last)> Known =
            new Dictionary<uint, (EntityType Type, object[] Last)>();

        private readonly Channel<byte[]> outbox =
            Channel.CreateUnbounded<byte[]>(new UnboundedChannelOptions { SingleReader = true });

        public void Send(byte[] data)
        {
            outbox.Writer.TryWrite(data);
        }

        public void Close()
        {
            outbox.Writer.TryComplete();
        }

        /// <summary>Sends queued messages one after another until closed or cancelled.</summary>
        public async Task RunSenderAsync(WebSocket socket, CancellationToken token)
        {
            try
            {
                await foreach (byte[] data in outbox.Reader.ReadAllAsync(token))
                {
                    await socket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Binary, true, token);
                }
            }
            catch (Exception)
            {
                // Cancelled, or the socket is gone.
            }
        }
    }

    public class World
    {
        private const double Size = 5000;
        private const double WhirlX = 3750;
        private const double WhirlY = 2500;
        private const double WhirlRadius = 150;
        private const double EatRadius = 50;
        private const double Speed = 10;
        private const int DotCount = 30;
        private const uint TickRate = 20;
        private const uint InvincibleTicks = 3 * TickRate;

        private readonly object sync = new object();
        private readonly Random random = new Random();
        private readonly Dictionary<uint, Entity> entities = new Dictionary<uint, Entity>();
        private readonly List<Connection> connections = new List<Connection>();
        private readonly Backend backend;
        private readonly int maxPlayers;
        private uint tick = 1;
        private uint nextUid = 1;

        public World(int maxPlayers, Backend backend)
        {
            this.maxPlayers = maxPlayers;
            this.backend = backend;
            Add(new Entity { Type = Schema.Whirlpool, X = WhirlX, Y = WhirlY });
            for (int i = 0; i < DotCount; i++)
            {
                Add(new Entity { Type = Schema.Dot, X = random.NextDouble() * Size, Y = random.NextDouble() * Size });
            }
        }

        public async Task RunAsync(CancellationToken token)
        {
            using PeriodicTimer timer = new PeriodicTimer(TimeSpan.FromMilliseconds(1000 / TickRate));
            try
            {
                while (await timer.WaitForNextTickAsync(token))
                {
                    Tick();
                }
            }
            catch (OperationCanceledException)
            {
                // The server is stopping.
            }
        }

        public Connection Connect()
        {
            Connection connection = new Connection();
            lock (sync)
            {
                connections.Add(connection);
            }
            return connection;
        }

        public void Disconnect(Connection connection)
        {
            lock (sync)
            {
                connections.Remove(connection);
                if (connection.Player != null)
                {
                    entities.Remove(connection.Player.Uid);
                }
                connection.Close();
            }
        }

        /// <summary>Handles one binary message from a connection; malformed messages are dropped.</summary>
        public void Receive(Connection connection, byte[] data)
        {
            lock (sync)
            {
                try
                {
                    PacketReader reader = new PacketReader(data);
                    switch (reader.U8())
                    {
                        case 1:
                            connection.Send(new byte[] { 1 });
                            break;
                        case 2:
                            Input(connection, reader.VString());
                            break;
                        case 3:
                            EnterWorld(connection, reader.VString());
                            break;
                        case 4:
                            Rpc(connection, reader);
                            break;
                    }
                }
                catch (Exception)
                {
                    // Truncated packet or bad JSON: ignored.
                }
            }
        }

        private void Add(Entity entity)
        {
            entity.Uid = nextUid++;
            entities.Add(entity.Uid, entity);
        }

        private void EnterWorld(Connection connection, string name)
        {
            int joined = connections.Count(c => c.Player != null);
            bool allowed = connection.Player != null || (!string.IsNullOrEmpty(name) && joined < maxPlayers);
            if (allowed && connection.Player == null)
            {
                connection.Player = new Entity { Type = Schema.Player, Name = name };
                Add(connection.Player);
                Spawn(connection);
                joined++;
            }
            if (allowed)
            {
                // The client's decoder forgets every entity on each ENTER_WORLD reply.
                connection.Known.Clear();
            }

            PacketWriter w = new PacketWriter(3);
            w.U32(allowed ? 1u : 0u);
            w.U32(allowed ? connection.Player.Uid : 0u);
            w.U32(tick);
            w.U32(TickRate);
            w.U32(TickRate);
            w.U32((uint)joined);
            w.U32((uint)maxPlayers);
            w.U32(0);
            w.VString(allowed ? connection.Player.Name : name);
            w.I32(0);
            w.I32(0);
            w.I32((int)Size);
            w.I32((int)Size);
            Schema.WriteTables(w);
            connection.Send(w.ToArray());
        }

        private void Input(Connection connection, string json)
        {
            Entity player = connection.Player;
            if (player == null)
            {
                return;
            }
            using JsonDocument document = JsonDocument.Parse(json);
            JsonElement root = document.RootElement;
            if (player.Dead == 1)
            {
                if (Field(root, "respawn") == 1)
                {
                    player.Dead = 0;
                    player.AnimationDeadTick = 0;
                    player.Dots = 0;
                    player.WhirlPoolTick = 0;
                    Spawn(connection);
                }
                return;
            }

            uint? yaw = Field(root, "mouseDown");
            if (yaw != null)
            {
                connection.Boosting = true;
            }
            if (Field(root, "mouseUp") != null)
            {
                connection.Boosting = false;
            }
            yaw = yaw ?? Field(root, "mouseMovedWhileDown") ?? Field(root, "mouseMoved");
            if (yaw != null)
            {
                player.Yaw = (int)(yaw.Value % 360);
                connection.Moving = true;
            }
        }

        private static uint? Field(JsonElement root, string name)
        {
            if (root.TryGetProperty(name, out JsonElement value) && value.ValueKind == JsonValueKind.Number
                && value.TryGetUInt32(out uint result))
            {
                return result;
            }
            return null;
        }

        private void Rpc(Connection connection, PacketReader reader)
        {
            uint index = reader.U32();
            if (index == Schema.RpcLogin)
            {
                string token = reader.VString();
                if (backend.GetUser(token) != null)
                {
                    connection.UserKey = token;
                }
            }
            else if (index == Schema.RpcSetTexture)
            {
                uint textureId = reader.U32();
                if (connection.Player != null)
                {
                    connection.Player.TextureId = textureId;
                }
            }
            else if (index == Schema.RpcLeaveGame && connection.Player != null && connection.Player.Dead == 0)
            {
                Kill(connection);
            }
        }

        private void PlaceAtSpawnPoint(Entity player)
        {
            do
            {
                player.X = 1000 + random.NextDouble() * 3000;
                player.Y = 1000 + random.NextDouble() * 3000;
            }
            while (Distance(player.X, player.Y, WhirlX, WhirlY) < WhirlRadius + EatRadius);
        }

        private void Spawn(Connection connection)
        {
            Entity player = connection.Player;
            PlaceAtSpawnPoint(player);
            player.Invincible = 1;
            connection.InvincibleUntil = tick + InvincibleTicks;
            connection.Moving = false;
            connection.Boosting = false;
        }

        private void Kill(Connection connection)
        {
            Entity player = connection.Player;
            player.Dead = 1;
            player.AnimationDeadTick = tick;
            connection.Moving = false;
            connection.Boosting = false;

            PacketWriter dead = new PacketWriter(4);
            dead.U32(Schema.RpcDead);
            connection.Send(dead.ToArray());

            string json = backend.AddSession(connection.UserKey, player.Dots);
            if (json != null)
            {
                PacketWriter session = new PacketWriter(4);
                session.U32(Schema.RpcAccountSession);
                session.VString(json);
                connection.Send(session.ToArray());
            }
        }

        private static double Distance(double x1, double y1, double x2, double y2)
        {
            double dx = x1 - x2;
            double dy = y1 - y2;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        private void Tick()
        {
            lock (sync)
            {
                tick++;
                List<Connection> joined = connections.Where(c => c.Player != null).ToList();
                foreach (Connection connection in joined)
                {
                    Step(connection);
                }
                if (tick % TickRate == 0)
                {
                    byte[] leaderboard = Leaderboard(joined);
                    foreach (Connection connection in joined)
                    {
                        connection.Send(leaderboard);
                    }
                }
                foreach (Connection connection in joined)
                {
                    connection.Send(EntityUpdate(connection));
                }
            }
        }

        private void Step(Connection connection)
        {
            Entity player = connection.Player;
            if (player.Invincible == 1 && tick >= connection.InvincibleUntil)
            {
                player.Invincible = 0;
            }
            if (player.Dead == 1)
            {
                return;
            }
            if (connection.Moving)
            {
                double speed = connection.Boosting ? 2 * Speed : Speed;
                double radians = player.Yaw * Math.PI / 180;
                player.X += Math.Cos(radians) * speed;
                player.Y += Math.Sin(radians) * speed;
                if (player.X < 0 || player.X > Size || player.Y < 0 || player.Y > Size)
                {
                    Kill(connection);
                    return;
                }
            }
            if (Distance(player.X, player.Y, WhirlX, WhirlY) < WhirlRadius)
            {
                player.WhirlPoolTick = tick;
                PlaceAtSpawnPoint(player);
            }
            foreach (Entity dot in entities.Values.Where(e => e.Type == Schema.Dot))
            {
                if (Distance(player.X, player.Y, dot.X, dot.Y) < EatRadius)
                {
                    player.Dots++;
                    dot.X = random.NextDouble() * Size;
                    dot.Y = random.NextDouble() * Size;
                }
            }
        }

        private byte[] Leaderboard(List<Connection> joined)
        {
            List<Entity> rows = joined.Select(c => c.Player).Where(p => p.Dead == 0)
                .OrderByDescending(p => p.Dots).ThenBy(p => p.Uid).Take(10).ToList();
            PacketWriter w = new PacketWriter(4);
            w.U32(Schema.RpcLeaderboard);
            w.U16((ushort)rows.Count);
            for (int rank = 0; rank < rows.Count; rank++)
            {
                Entity p = rows[rank];
                w.U32(p.Uid);
                w.VString(p.Name);
                w.U32((uint)rank);
                w.U32(p.Dots);
                w.U32(0);
                w.I32((int)Math.Floor(p.X * 100));
                w.I32((int)Math.Floor(p.Y * 100));
            }
            return w.ToArray();
        }

        private byte[] EntityUpdate(Connection connection)
        {
            Dictionary<uint, (EntityType Type, object[] Last)> known = connection.Known;
            PacketWriter w = new PacketWriter(0);
            w.U32(tick);

            List<uint> removed = known.Keys.Where(uid => !entities.ContainsKey(uid)).ToList();
            w.Varint(removed.Count);
            foreach (uint uid in removed)
            {
                w.U32(uid);
                known.Remove(uid);
            }

            List<List<Entity>> groups = Schema.Types
                .Select(t => entities.Values.Where(e => e.Type == t && !known.ContainsKey(e.Uid)).ToList())
                .Where(g => g.Count > 0).ToList();
            w.Varint(groups.Count);
            foreach (List<Entity> group in groups)
            {
                w.Varint(group.Count);
                w.U32(group[0].Type.Iota);
                foreach (Entity entity in group)
                {
                    w.U32(entity.Uid);
                    known[entity.Uid] = (entity.Type, null);
                }
            }

            foreach (EntityType type in Schema.Types)
            {
                w.U32(type.Iota);
                List<uint> uids = known.Where(k => k.Value.Type == type).Select(k => k.Key).OrderBy(u => u).ToList();
                byte[] absent = new byte[(uids.Count + 7) / 8];
                PacketWriter body = new PacketWriter();
                int count = type.AttributeNames.Length;
                for (int i = 0; i < uids.Count; i++)
                {
                    object[] last = known[uids[i]].Last;
                    object[] values = entities[uids[i]].Values();
                    byte[] flags = new byte[(count + 7) / 8];
                    for (int j = 0; j < count; j++)
                    {
                        if (last == null || !Equals(last[j], values[j]))
                        {
                            flags[j / 8] |= (byte)(1 << (j % 8));
                        }
                    }
                    if (flags.All(f => f == 0))
                    {
                        absent[i / 8] |= (byte)(1 << (i % 8));
                        continue;
                    }
                    body.Bytes(flags);
                    for (int j = 0; j < count; j++)
                    {
                        if ((flags[j / 8] & (1 << (j % 8))) != 0)
                        {
                            WriteValue(body, type.AttributeTypes[j], values[j]);
                        }
                    }
                    known[uids[i]] = (type, values);
                }
                w.Bytes(absent);
                w.Bytes(body.ToArray());
            }
            return w.ToArray();
        }

        private static void WriteValue(PacketWriter w, AttributeType type, object value)
        {
            switch (type)
            {
                case AttributeType.Uint32:
                    w.U32((uint)value);
                    break;
                case AttributeType.Int32:
                    w.I32((int)value);
                    break;
                case AttributeType.String:
                    w.VString((string)value);
                    break;
                case AttributeType.Vector2:
                    (int x, int y) = ((int, int))value;
                    w.I32(x);
                    w.I32(y);
                    break;
            }
        }
    }
}

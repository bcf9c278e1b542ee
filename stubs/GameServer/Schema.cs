// Stand-in for the game's world server, which can't be had: the entity types, their attributes
// and the RPC table that the ENTER_WORLD reply announces to the client.
using System;
using System.Linq;

namespace GameServer
{
    public enum AttributeType : uint
    {
        Uint32 = 1,
        Int32 = 2,
        String = 4,
        Vector2 = 5,
    }

    public enum ParamType : byte
    {
        Uint32 = 0,
        Int32 = 1,
        Float = 2,
        String = 3,
    }

    public class EntityType
    {
        public readonly uint Iota;
        public readonly string Name;
        public readonly string EntityClass;
        public readonly string[] AttributeNames;
        public readonly AttributeType[] AttributeTypes;

        /// <summary>Attributes are given as "name:Type", in wire order.</summary>
        public EntityType(uint iota, string name, string entityClass, params string[] attributes)
        {
            Iota = iota;
            Name = name;
            EntityClass = entityClass;
            AttributeNames = attributes.Select(a => a.Split(':')[0]).ToArray();
            AttributeTypes = attributes.Select(a => Enum.Parse<AttributeType>(a.Split(':')[1])).ToArray();
        }
    }

    public static class Schema
    {
        public const uint RpcLeaderboard = 0;
        public const uint RpcAccountSession = 1;
        public const uint RpcDead = 2;
        public const uint RpcLogin = 3;
        public const uint RpcSetTexture = 4;
        public const uint RpcLeaveGame = 5;

        private static readonly string[] PropAttributes =
        {
            "model:String", "entityClass:String", "position:Vector2", "yaw:Int32",
        };

        public static readonly EntityType Player = new EntityType(1, "GamePlayer", "Player",
            PropAttributes.Concat(new[]
            {
                "name:String", "dots:Uint32", "textureId:Uint32", "invincible:Uint32", "dead:Uint32",
                "whirlPoolTick:Uint32", "animationDeadTick:Uint32",
            }).ToArray());
        public static readonly EntityType Dot = new EntityType(2, "Dot", "Prop", PropAttributes);
        public static readonly EntityType Whirlpool = new EntityType(3, "Whirlpool", "Prop", PropAttributes);
        public static readonly EntityType[] Types = { Player, Dot, Whirlpool };

        /// <summary>Name, isArray, then the arguments as "name:Type"; the index is the position.</summary>
        private static readonly (string Name, bool IsArray, string[] Args)[] Rpcs =
        {
            ("Leaderboard", true, new[]
            {
                "uid:Uint32", "name:String", "rank:Uint32", "dots:Uint32", "kills:Uint32", "positionX:Float",
                "positionY:Float",
            }),
            ("AccountSession", false, new[] { "json:String" }),
            ("Dead", false, new string[0]),
            ("Login", false, new[] { "token:String" }),
            ("SetTexture", false, new[] { "textureId:Uint32" }),
            ("LeaveGame", false, new string[0]),
        };

        /// <summary>Writes the attribute maps and the RPC table, the tail of the ENTER_WORLD reply.</summary>
        public static void WriteTables(PacketWriter w)
        {
            w.U32((uint)Types.Length);
            foreach (EntityType type in Types)
            {
                w.U32(type.Iota);
                w.VString(type.Name);
                w.U32((uint)type.AttributeNames.Length);
                for (int i = 0; i < type.AttributeNames.Length; i++)
                {
                    w.VString(type.AttributeNames[i]);
                    w.U32((uint)type.AttributeTypes[i]);
                }
            }
            w.U32((uint)Rpcs.Length);
            foreach ((string name, bool isArray, string[] args) in Rpcs)
            {
                w.VString(name);
                w.U8((byte)args.Length);
                w.U8(isArray ? (byte)1 : (byte)0);
                foreach (string arg in args)
                {
                    w.VString(arg.Split(':')[0]);
                    w.U8((byte)Enum.Parse<ParamType>(arg.Split(':')[1]));
                }
            }
        }
    }
}

/*
 * Defines the RPC message shapes, converts them to and from wire form, and keeps two player
 * preferences. Incoming leaderboard and account-session payloads arrive as string-keyed
 * dictionaries. RpcDecoder turns them into LeaderboardRpc and AccountSession objects, and the
 * static signals in RpcSignal carry those results to listeners such as the ranking list and the
 * position viewer. Outgoing requests go the other way: RpcEncoder copies a typed request's name
 * and fields into a Next.Packets.RpcRequest body. LocalStorage is a lazily created single instance
 * that reads and writes PlayerPrefs keys.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using fastJSON;
using strange.extensions.signal.impl;
using Services;
using Newtonsoft.Json;
using AssemblyCSharp.Api;
namespace AssemblyCSharp {
	/// <summary>
	/// Process-wide signals shared by every subscriber; a listener added here stays registered
	/// until it is removed explicitly.
	/// </summary>
	public class RpcSignal {
        public static readonly Signal<List<LeaderboardRpc>> leaderboardRpcSignal = new Signal<List<LeaderboardRpc>>();
        public static readonly Signal<AccountSession> accountSessionRpcSignal = new Signal<AccountSession>();
    }
    
    public class RpcMethod {
        public static readonly string LEADERBOARD = "Leaderboard";
        public static readonly string ACCOUNT_SESSION = "AccountSession";
        public static readonly string LEAVE_GAME = "leave_game";
    }

    public class OutRpc {
        public string name;
    }
    
    public class SetModeRpc {
        public string mode;
    }

    public class LoginRpc: OutRpc {
        public string token;
    }

    public class LoginResponseRpc {
        public string json;
    }
    public class AccountSessionRpc {
        public string json;
    }
    
    public class DeadRpc{

    }
    public class SetTextureRpc: OutRpc{
        public uint textureId;
    }

    /// <summary>
    /// One leaderboard row. teamId stays 0 when the payload has no teamId key, and x/y hold the
    /// server-side position copied from positionX/positionY.
    /// </summary>
    public class LeaderboardRpc
	{
		public uint uid;
        public string name;
		public uint rank;
		public uint dots;
        public uint kills;
		public uint teamId;
        public float x;
        public float y;
    }

    public class Session{
        public int experienceGained;
        public int levelsGained;
        public int coinsGained;

        public List<int> itemsGained;
    }

    public class LeaveGame{
        public string name;
    }

    public class AccountSession{

        public string status;
        public User user;
        public Session session;
    }

    public class RpcDecoder
	{
        /// <summary>
        /// Each dictionary is converted on its own. A missing key or an unconvertible value throws,
        /// the exception is logged and only that row is dropped, so the result can be shorter than
        /// the input. A null array yields an empty list, never null.
        /// </summary>
        public static List<LeaderboardRpc> DecodeLeaderboard(Dictionary<string, object>[] data) 
		{
            List<LeaderboardRpc> leaderboardRpc = new List<LeaderboardRpc>();
            if (data == null) return leaderboardRpc;
			foreach (Dictionary<string,object> persona in data)
			{
				try {
					LeaderboardRpc value = new LeaderboardRpc();
					value.uid = Convert.ToUInt32(persona["uid"]);
					value.name = Convert.ToString(persona["name"]);
					value.rank = Convert.ToUInt32(persona["rank"]);
					value.dots = Convert.ToUInt32(persona["dots"]);
					value.kills = Convert.ToUInt32(persona["kills"]);
                    value.x = Convert.ToSingle(persona["positionX"]);
                    value.y = Convert.ToSingle(persona["positionY"]);
					if (persona.ContainsKey("teamId")) {
						value.teamId = Convert.ToUInt32(persona["teamId"]);
					}
					leaderboardRpc.Add(value);
				} catch (Exception e) {
					Debug.LogException(e, null);
				}
			}
			return leaderboardRpc;
		}

        /// <summary>
        /// Returns null when data is null or has no "json" key; otherwise fastJSON deserializes the
        /// string under that key into an AccountSession.
        /// </summary>
        public static AccountSession DecodeAccountSession(Dictionary<string, object> data) {
            if (data == null) return null;

            if (!data.ContainsKey("json")) return null;
            
            string jsonString = data["json"].ToString();
            Debug.Log(jsonString);
            var session = fastJSON.JSON.ToObject<AccountSession>(jsonString);
            return session;
        }
    }


    public class RpcEncoder {
        public static Next.Packets.RpcRequest EncodeLogin(LoginRpc rpc) {
            Next.Packets.RpcRequest rs = new Next.Packets.RpcRequest();
            rs.name = rpc.name;
            Dictionary<string, object> body = new Dictionary<string, object>();
            body.Add("token", rpc.token);
            rs.body = body;
            return rs;
        }

        /// <summary>
        /// Only the name is sent; unlike the other encoders, no body is attached.
        /// </summary>
        public static Next.Packets.RpcRequest EncodeLeaveGame(LeaveGame rpc) {
            Next.Packets.RpcRequest rs = new Next.Packets.RpcRequest();
            rs.name = rpc.name;
            return rs;
        }

        public static Next.Packets.RpcRequest EncodeSetTexture(SetTextureRpc rpc) {
            Next.Packets.RpcRequest rs = new Next.Packets.RpcRequest();
            rs.name = rpc.name;
            Dictionary<string, object> body = new Dictionary<string, object>();
            body.Add("textureId", rpc.textureId);
            rs.body = body;
            return rs;
        }
    }

    public class LocalStorage {
        static readonly string PlayerName = "PlayerName";
        static readonly string DiscordJoined = "discordJoined";
        private static LocalStorage _sInstance = null;

        private LocalStorage() {}

        /// <summary>
        /// Created on first call and reused afterwards; the instance has no fields, because all
        /// state lives in PlayerPrefs.
        /// </summary>
        public static LocalStorage Instance() {
            if (_sInstance == null) {
                _sInstance = new LocalStorage();
            }
            return _sInstance;
        }

        public string GetPlayerName() {
            return PlayerPrefs.GetString(PlayerName);
        }

        public void SetPlayerName(string name) {
            PlayerPrefs.SetString(PlayerName, name);
        }

        /// <summary>
        /// SetDiscordJoined stores "True" or "False", which bool.Parse accepts; any other stored
        /// text makes Parse throw and the method return false.
        /// </summary>
        public bool GetDiscordJoined() {
            string val = PlayerPrefs.GetString(DiscordJoined);
            if (val == null) {
                Debug.Log("val is empty");
                return false;
            }
            Debug.Log("val: "+ val);
            try {
                return bool.Parse(val);
            } catch {}

            return false;
        }

        public void SetDiscordJoined(bool val) {
            PlayerPrefs.SetString(DiscordJoined, val+"");
        }
    }
}

// Stand-in for the game's account backend, which can't be had: users made on first login,
// the item catalogue, and the experience, levels and coins a finished life brings.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace GameServer
{
    public class User
    {
        public string Key { get; set; }
        public string Name { get; set; }
        public int Level { get; set; }
        public int Experience { get; set; }
        public int RequireExperience { get; set; }
        public int Coins { get; set; }
        public int CurrentItemId { get; set; }
        public List<int> Items { get; set; }
    }

    public class Item
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Category { get; set; }
    }

    public class Backend
    {
        public static readonly Item[] Items =
        {
            new Item { Id = 1, Name = "Classic", Category = "Spinner" },
            new Item { Id = 2, Name = "Azure", Category = "Spinner" },
            new Item { Id = 7, Name = "Golden", Category = "Spinner" },
            new Item { Id = 3, Name = "Ember", Category = "Reward" },
            new Item { Id = 4, Name = "Star", Category = "Reward" },
            new Item { Id = 8, Name = "Moon", Category = "Reward" },
            new Item { Id = 5, Name = "Streamer", Category = "YouTuber" },
            new Item { Id = 6, Name = "Vlogger", Category = "YouTuber" },
            new Item { Id = 9, Name = "Creator", Category = "YouTuber" },
        };

        private readonly object sync = new object();
        private readonly Dictionary<string, User> byKey = new Dictionary<string, User>();
        private readonly Dictionary<string, User> byIdentity = new Dictionary<string, User>();

        public string Login(string provider, string token)
        {
            lock (sync)
            {
                string identity = provider + "/" + token;
                if (!byIdentity.TryGetValue(identity, out User user))
                {
                    user = new User
                    {
                        Key = Guid.NewGuid().ToString("N"),
                        Name = provider + "_" + (byIdentity.Count + 1),
                        Level = 1,
                        Experience = 0,
                        RequireExperience = 100,
                        Coins = 0,
                        CurrentItemId = 1,
                        Items = new List<int> { 1 },
                    };
                    byIdentity[identity] = user;
                    byKey[user.Key] = user;
                }
                return JsonSerializer.Serialize(user, JsonSerializerOptions.Web);
            }
        }

        /// <summary>The user's JSON, or null for an unknown key.</summary>
        public string GetUser(string key)
        {
            lock (sync)
            {
                if (key == null || !byKey.TryGetValue(key, out User user))
                {
                    return null;
                }
                return JsonSerializer.Serialize(user, JsonSerializerOptions.Web);
            }
        }

        /// <summary>
        /// Adds the gains of a life that ate the given dots and returns the AccountSession json,
        /// or null for an unknown key.
        /// </summary>
        public string AddSession(string key, uint dots)
        {
            lock (sync)
            {
                if (key == null || !byKey.TryGetValue(key, out User user))
                {
                    return null;
                }
                int experience = (int)dots * 10;
                int coins = (int)dots;
                int levels = 0;
                user.Experience += experience;
                while (user.Experience >= user.RequireExperience)
                {
                    user.Experience -= user.RequireExperience;
                    user.Level += 1;
                    user.RequireExperience = 100 * user.Level;
                    levels++;
                }
                user.Coins += coins;
                var answer = new
                {
                    status = "ok",
                    user = user,
                    session = new
                    {
                        experienceGained = experience,
                        levelsGained = levels,
                        coinsGained = coins,
                        itemsGained = new int[0],
                    },
                };
                return JsonSerializer.Serialize(answer, JsonSerializerOptions.Web);
            }
        }
    }
}

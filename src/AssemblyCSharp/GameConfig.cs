/*
 * Reads the server addresses once, on first use of Instance, from the Resources text asset
 * "config", which it parses as JSON into a Config. The two getters return the stored fields. If
 * the asset is missing, both addresses are null.
 */
using fastJSON;
using UnityEngine;

namespace AssemblyCSharp
{
    /// <summary>
    /// Server addresses read once from the bundled Resources/config.
    /// </summary>
    public class GameConfig
    {
        public class Config
        {
            public string gameServer;
            public string apiServer;
        }

        private static GameConfig _instance;
        private Config config;

        private GameConfig()
        {
            TextAsset text = Resources.Load<TextAsset>("config");
            // Without the asset, an empty Config is kept, so both getters return null rather than
            // throwing.
            config = text != null ? JSON.ToObject<Config>(text.text) : new Config();
        }

        public static GameConfig Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GameConfig();
                }
                return _instance;
            }
        }

        public string getGameServerAddress()
        {
            return config.gameServer;
        }

        public string getApiServerAddress()
        {
            return config.apiServer;
        }
    }
}

/*
 * Holds per-life game state and three start-screen flags in one lazily created instance. BestRank
 * keeps the best rank reported since the last ClearRank. The flags are integers stored in
 * PlayerPrefs under fixed keys; each getter reads its key with 0 as the default, and each Restore
 * method writes the key back. SetPlayerTick keeps the latest Entity given to it.
 */
using Next.Packets;
using UnityEngine;

namespace AssemblyCSharp
{
    /// <summary>
    /// State of the current life (reward session, best rank, the player's last tick) and the
    /// stored start-screen flags, which read 0 when never stored.
    /// </summary>
    public class GameModule
    {
        private const string BG_MUSIC = "BGMusic";
        private const string FIRST_TIME = "FirstTime";
        private const string FIRST_TIME_IN_SHOP = "FirstTimeInShop";

        private static GameModule _instance;
        private Entity playerTick;

        public AccountSession AccountSession;

        /// <summary>
        /// One-based; 0 until a rank is reported.
        /// </summary>
        public uint BestRank { get; private set; }

        public static GameModule Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GameModule();
                }
                return _instance;
            }
        }

        public void ClearRank()
        {
            BestRank = 0;
        }

        public void UpdateBestRank(uint rank)
        {
            // With BestRank at 0, reports of 5, 3 and 7 leave it at 5, then 3, then 3: the first
            // report is always taken, and later ones only when they are lower.
            if (BestRank == 0 || rank < BestRank)
            {
                BestRank = rank;
            }
        }

        public void SetPlayerTick(Entity tick)
        {
            playerTick = tick;
        }

        public int GetBGMusic()
        {
            return PlayerPrefs.GetInt(BG_MUSIC, 0);
        }

        public void RestoreBGMusic(int value)
        {
            PlayerPrefs.SetInt(BG_MUSIC, value);
        }

        public int GetFirstTime()
        {
            return PlayerPrefs.GetInt(FIRST_TIME, 0);
        }

        public void RestoreFirstTime(int value)
        {
            PlayerPrefs.SetInt(FIRST_TIME, value);
        }

        public int GetFirstTimeInShop()
        {
            return PlayerPrefs.GetInt(FIRST_TIME_IN_SHOP, 0);
        }

        public void RestoreFirstTimeInShop(int value)
        {
            PlayerPrefs.SetInt(FIRST_TIME_IN_SHOP, value);
        }
    }
}

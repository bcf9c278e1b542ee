using System.Collections.Generic;

namespace AssemblyCSharp.Api
{
    /// <summary>
    /// A backend account. key signs the later calls and the in-game Login RPC; items are the ids
    /// the user owns.
    /// </summary>
    public class User
    {
        public string key;
        public string name;
        public int level;
        public int experience;
        public int requireExperience;
        public int coins;
        public int currentItemId;
        public List<int> items;
    }
}

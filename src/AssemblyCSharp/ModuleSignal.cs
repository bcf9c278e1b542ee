using System.Collections.Generic;
using AssemblyCSharp.Api;
using strange.extensions.signal.impl;

namespace AssemblyCSharp
{
    /// <summary>
    /// Signals of the account and shop modules. As with RpcSignal, each listener must remove
    /// itself.
    /// </summary>
    public class ModuleSignal
    {
        public static readonly Signal<bool> LoginStatusChanged = new Signal<bool>();
        public static readonly Signal<Item, ItemObtainChannel> ObtainItemEvent = new Signal<Item, ItemObtainChannel>();
        public static readonly Signal<List<Item>> MineItemsUpdate = new Signal<List<Item>>();
    }
}

/*
 * Holds upgrade information and opens its URL; SetInfo must be called before OpenAppStore, which
 * reads info.url.
 */
using UnityEngine;
using AssemblyCSharp.Api;

namespace AssemblyCSharp
{
    public class UpgradeUI : MonoBehaviour
    {
        private UpgradeInfo info;

        public void SetInfo(UpgradeInfo info)
        {
            this.info = info;
        }

        void Start()
        {

        }

        public void OpenAppStore()
        {
            Application.OpenURL(info.url);
        }
    }
}

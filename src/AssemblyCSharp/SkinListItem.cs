using AssemblyCSharp.Api;
using UnityEngine;
using UnityEngine.UI;

namespace AssemblyCSharp
{
    /// <summary>
    /// One skin of the shop: its name and sprite, with a lock over it while logged out.
    /// </summary>
    public class SkinListItem : MonoBehaviour
    {
        public Text nameText;
        public Image skinImage;
        public GameObject lockView;

        public void SetIsLogin(bool isLogin)
        {
            lockView.SetActive(!isLogin);
        }

        public void SetItemData(Item item)
        {
            nameText.text = item.name;
            skinImage.sprite = ShopModule.GetSpriteById((uint)item.id);
        }
    }
}

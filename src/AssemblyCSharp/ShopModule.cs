using System;
using System.Collections.Generic;
using AssemblyCSharp.Api;
using UnityEngine;

namespace AssemblyCSharp
{
    /// <summary>
    /// The backend's skin list, fetched once at start.
    /// </summary>
    public class ShopModule
    {
        private static ShopModule _instance;
        private List<Item> items = new List<Item>();

        public static ShopModule Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ShopModule();
                }
                return _instance;
            }
        }

        public static Sprite GetSpriteById(uint id)
        {
            return Resources.Load("TextureAssets/skin_" + id, typeof(Sprite)) as Sprite;
        }

        public void GetShopItems()
        {
            Apis.GetItems((Exception err, List<Item> result) =>
            {
                if (err != null)
                {
                    Debug.Log("Shop items not loaded: " + err.Message);
                    return;
                }
                items = result;
            });
        }

        /// <summary>
        /// category is a Category name, such as "Spinner".
        /// </summary>
        public List<Item> GetCategoryList(string category)
        {
            return items.FindAll(item => item.category.ToString() == category);
        }

        /// <summary>
        /// The shop items the logged-in user owns; empty while logged out.
        /// </summary>
        public List<Item> GetMineItems()
        {
            User user = UserModule.Instance.GetUserInfo();
            if (user == null || user.items == null)
            {
                return new List<Item>();
            }
            return items.FindAll(item => user.items.Contains(item.id));
        }
    }
}

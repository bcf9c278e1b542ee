/*
 * Builds and manages a skin shop screen with four horizontally scrolling lists (spinners, rewards,
 * YouTubers and owned), each filled from ShopModule data by instantiating one SkinListItem per
 * entry inside its content view. Start wires the four tab buttons and subscribes to the login and
 * owned-items signals, and OnDestroy removes those subscriptions again. The first call to
 * ShowSkinShop builds all lists and sets isInit; after that, login changes rebuild everything
 * through RefreshSkinShop, and owned-item updates rebuild only the owned list. Tab clicks only
 * restyle the buttons' sprites and text colours, and every created item is tracked in spinHandle
 * so a full refresh can destroy it.
 */
using AssemblyCSharp.Api;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using cn.sharesdk.unity3d;

namespace AssemblyCSharp
{
    public class SkinShop : MonoBehaviour
    {
        /// <summary>
        /// Collects the GameObject of every SkinListItem that CreatSkinListItem creates in all four
        /// lists, including the owned one; RefreshSkinShop destroys everything listed here before
        /// it rebuilds.
        /// </summary>
        private List<GameObject> spinHandle = new List<GameObject>();
        private GameMainController gameBehavior;
        private List<Item> sprinnersSkinList;
        private List<Item> rewardsSkinList;
        private List<Item> youtubersSkinList;
        private List<Item> ownedSkinList;

        /// <summary>
        /// Only InitSkinShop sets this; until it is true, login changes do not rebuild the lists,
        /// and ShowSkinShop performs the first build.
        /// </summary>
        private bool isInit;

        public GameObject spinnersSkinContentView;
        public GameObject rewardsSkinContenView;
        public GameObject youtubersSkinContentView;
        public GameObject ownedSkinContenView;

        public GameObject tabPanelOwned;
        public GameObject tabPanelSpinners;
        public GameObject tabPanelRewards;
        public GameObject tabPanelYoutubers;

        public SkinListItem skinListItemPrefab;
        public Loading loadingUIPrefab;

        /// <summary>
        /// Layout in the content view's units: each item is 175 wide, items are 23 apart, and the
        /// first item starts 33 from the left edge, so consecutive items are 198 apart.
        /// </summary>
        private float skinListItemWidth = 175;
        private float skinListItemGap = 23;
        private float skinLeftGap = 33;

        private UnityEngine.UI.Button tabPanelOwnedBtn;
        private UnityEngine.UI.Button tabPanelSpinnersBtn;
        private UnityEngine.UI.Button tabPanelRewardsBtn;
        private UnityEngine.UI.Button tabPanelYoutubersBtn;

        private UnityEngine.UI.Button[] tabPanelButtons = new UnityEngine.UI.Button[] { };

        private Sprite tabLeftChecked;
        private Sprite tabLeftNormal;

        private Sprite tabMiddleChecked;
        private Sprite tabMiddleNormal;

        private Sprite tabRightChecked;
        private Sprite tabRightNormal;

        /// <summary>
        /// Cached from UserModule by SetIsLogin and passed to each item as it is created, so items
        /// built before a login change keep the old value until the lists are rebuilt.
        /// </summary>
        private bool isLogin;

        /// <summary>
        /// CreatSkinListItem skips any item whose id appears in this array, in every list including
        /// the owned one.
        /// </summary>
        private int[] fliterItemIds = new int[]{2,3,4,5,6};


        void Awake()
        {
            // Expects the main camera to carry the GameMainController, which opens the recommend
            // panel and hides the shop.
            gameBehavior = Camera.main.GetComponent<GameMainController>();
        }

        // Use this for initialization
        void Start()
        {
            // A missing asset leaves the field null.
            tabLeftChecked = Resources.Load("TextureAssets/btn_spinners_left_checked", typeof(Sprite)) as Sprite;

            tabLeftNormal = Resources.Load("TextureAssets/btn_spinners_left_normal", typeof(Sprite)) as Sprite;

            tabMiddleChecked = Resources.Load("TextureAssets/btn_spinners_middle_checked", typeof(Sprite)) as Sprite;

            tabMiddleNormal = Resources.Load("TextureAssets/btn_spinners_middle_normal", typeof(Sprite)) as Sprite;

            tabRightChecked = Resources.Load("TextureAssets/btn_spinners_right_checked", typeof(Sprite)) as Sprite;

            tabRightNormal = Resources.Load("TextureAssets/btn_spinners_right_normal", typeof(Sprite)) as Sprite;

            // Each button is located by its child name, and RefreshTabPanelButtonBackgroundImg
            // matches these same names in its switch, so a renamed child must be changed in both
            // places.
            tabPanelButtons = new UnityEngine.UI.Button[4];
            GameObject tabPanelBtnObj = tabPanelOwned.transform.Find("TabPanelOwnedButton").gameObject;
            tabPanelOwnedBtn = tabPanelBtnObj.GetComponent<UnityEngine.UI.Button>();
            tabPanelButtons[0] = tabPanelOwnedBtn;
            tabPanelOwnedBtn.onClick.AddListener(delegate ()
            {
                TabPanelOwnedOnClick(tabPanelOwnedBtn);
            });

            tabPanelBtnObj = tabPanelSpinners.transform.Find("TabPanelSpinnersButton").gameObject;
            tabPanelSpinnersBtn = tabPanelBtnObj.GetComponent<UnityEngine.UI.Button>();
            tabPanelButtons[1] = tabPanelSpinnersBtn;
            tabPanelSpinnersBtn.onClick.AddListener(delegate ()
            {
                TabPanelSpinnersOnClick(tabPanelSpinnersBtn);
            });

            tabPanelBtnObj = tabPanelRewards.transform.Find("TabPanelRewardsButton").gameObject;
            tabPanelRewardsBtn = tabPanelBtnObj.GetComponent<UnityEngine.UI.Button>();
            tabPanelButtons[2] = tabPanelRewardsBtn;
            tabPanelRewardsBtn.onClick.AddListener(delegate ()
            {
                TabPanelRewardsOnClick(tabPanelRewardsBtn);
            });

            tabPanelBtnObj = tabPanelYoutubers.transform.Find("TabPanelYoutubersButton").gameObject;
            tabPanelYoutubersBtn = tabPanelBtnObj.GetComponent<UnityEngine.UI.Button>();
            tabPanelButtons[3] = tabPanelYoutubersBtn;
            tabPanelYoutubersBtn.onClick.AddListener(delegate ()
            {
                TabPanelYoutubersOnClick(tabPanelYoutubersBtn);
            });

            //这里订阅了登录信号，假如数据已经完成设置，那么一旦登录状态变化，我们就刷新SkinShop的数据
            ModuleSignal.LoginStatusChanged.AddListener(UpdateLoginStatus);

            //这里订阅了我的皮肤刷新信号
            ModuleSignal.MineItemsUpdate.AddListener(UpdateOwnedSkin);

            firstTimeInShop();
        }

        void OnDestroy()
        {
            ModuleSignal.LoginStatusChanged.RemoveListener(UpdateLoginStatus);
            ModuleSignal.MineItemsUpdate.RemoveListener(UpdateOwnedSkin);
        }

        /// <summary>
        /// 初次进入皮肤商店时，弹出推荐页面
        /// </summary>
        public void firstTimeInShop()
        {
            int isFirstTime = GameModule.Instance.GetFirstTimeInShop();
            // A stored 0 means the recommend panel has not been shown yet; writing 1 afterwards
            // makes later calls skip it.
            if (isFirstTime == 0)
            {
                    gameBehavior.ShowRecommendPannel();
                    GameModule.Instance.RestoreFirstTimeInShop(1);
            }
        }

        /// <summary>
        /// Handler for LoginStatusChanged. The bool argument is ignored and the state is reread
        /// from UserModule; the lists are rebuilt only after the first build, so each item's login
        /// state stays current.
        /// </summary>
        public void UpdateLoginStatus(bool isLogin)
        {
            UpdateIsLogin();
            if (isInit)
            {
                RefreshSkinShop();
            }
        }

        public void SetIsLogin()
        {
            this.isLogin = UserModule.Instance.IsLogin;
        }

        public void UpdateIsLogin()
        {
            SetIsLogin();
        }

        private void GetSpinnersSkinList()
        {
            sprinnersSkinList = GetSkinList(Category.Spinner);
        }

        private void InitSpinnersSkinView()
        {
            CreatSkinListItem(sprinnersSkinList, spinnersSkinContentView);
        }

        private void GetRewardsSkinList()
        {
            rewardsSkinList = GetSkinList(Category.Reward);
        }

        private void InitRewardsSkinView()
        {
            CreatSkinListItem(rewardsSkinList, rewardsSkinContenView);
        }

        private void GetYoutubersSkinList()
        {
            youtubersSkinList = GetSkinList(Category.YouTuber);
        }

        private void InitYoutubersSkinView()
        {
            CreatSkinListItem(youtubersSkinList, youtubersSkinContentView);
        }

        private void GetOwnedSkinList()
        {
            ownedSkinList = ShopModule.Instance.GetMineItems();
        }

        private void InitOwnedSkinView()
        {
            // Unlike CreatSkinListItem, this line needs ownedSkinList to be non-null, because it
            // reads Count first.
            Debug.Log("owned skin list count is " + ownedSkinList.Count);
            CreatSkinListItem(ownedSkinList, ownedSkinContenView);
        }

        private void RefreshOwnedSkinView()
        {
            // Destroy is deferred until the end of the frame, so childCount stays constant and
            // indexing by i visits every child; the new items are added before the old ones
            // actually disappear.
            for (int i = 0; i < ownedSkinContenView.transform.childCount; i++)
            {
                GameObject child = ownedSkinContenView.transform.GetChild(i).gameObject;
                GameObject.Destroy(child);
            }

            InitOwnedSkinView();
        }

        /// <summary>
        /// The old owned items are cleared and the new ones are positioned from the left again.
        /// </summary>
        public void UpdateOwnedSkin(List<Item> newOwnedSkinList)
        {
            ownedSkinList = newOwnedSkinList;
            RefreshOwnedSkinView();
        }

        private List<Item> GetSkinList(Category category)
        {
            // The enum name, for example "Spinner", is the key passed to ShopModule.
            return ShopModule.Instance.GetCategoryList(category.ToString());
        }
        // 从skinlist中读取数据，每个数据实例化一个SkinListItem, 输出到contentView底下
        private void CreatSkinListItem(List<Item> data, GameObject contentView)
        {
            // A null list is treated as empty: no items are created, and the content is sized for
            // a single slot.
            int skinListCount = 0;
            if(data != null)
            {
                skinListCount = data.Count;
            }
           
            float axisX = 0;
            int fliterItemNum = 0;
            for (int i = 0; i < skinListCount; i++)
            {
                if(System.Array.IndexOf(fliterItemIds, data[i].id) != -1)
                {
                    continue;
                }
                SkinListItem clone = Instantiate(skinListItemPrefab, contentView.transform);
                clone.transform.SetAsLastSibling();
                clone.SetIsLogin(isLogin);
                clone.SetItemData(data[i]);
                spinHandle.Add(clone.gameObject);
                RectTransform skinListItemRectTransform = clone.GetComponent<RectTransform>();
                // fliterItemNum counts the items actually placed, not i, so filtered entries leave
                // no gap. With nothing filtered, the third item (i = 2) sits at 2 * 198 + 33 =
                // 429; if entry 0 is filtered, entry 1 still lands at 33.
                if(i > 0)
                {
                    axisX = fliterItemNum * (skinListItemWidth + skinListItemGap);
                }

                skinListItemRectTransform.anchoredPosition3D = new Vector3(axisX + skinLeftGap, 0.0f, 0.0f);
                fliterItemNum = fliterItemNum + 1;
            }

            // The width is the last placed item's offset plus one item, one gap and the left gap:
            // three items give 396 + 175 + 23 + 33 = 627, and an empty list still gets 231. The
            // height is fixed at 343.
            RectTransform contentRect = contentView.GetComponent<RectTransform>();
            contentRect.sizeDelta = new Vector2(axisX + skinListItemWidth + skinListItemGap + skinLeftGap, 343f);
        }

        private void TabPanelOwnedOnClick(UnityEngine.UI.Button btn)
        {
            // All tabs are reset first, then this one gets teal text and the checked left sprite;
            // Owned is the only tab that uses the left-end sprites.
            RefreshTabPanelButtonBackgroundImg(btn.name);
            btn.GetComponentInChildren<UnityEngine.UI.Text>().color = new Color(0.21f, 0.50f, 0.56f, 1.0f);

            UnityEngine.UI.Image backgroundImg = btn.GetComponent<UnityEngine.UI.Image>();
            backgroundImg.sprite = tabLeftChecked;
        }

        private void TabPanelSpinnersOnClick(UnityEngine.UI.Button btn)
        {
            RefreshTabPanelButtonBackgroundImg(btn.name);
            btn.GetComponentInChildren<UnityEngine.UI.Text>().color = new Color(0.21f, 0.50f, 0.56f, 1.0f);

            UnityEngine.UI.Image backgroundImg = btn.GetComponent<UnityEngine.UI.Image>();
            backgroundImg.sprite = tabMiddleChecked;
        }

        private void TabPanelRewardsOnClick(UnityEngine.UI.Button btn)
        {
            RefreshTabPanelButtonBackgroundImg(btn.name);
            btn.GetComponentInChildren<UnityEngine.UI.Text>().color = new Color(0.21f, 0.50f, 0.56f, 1.0f);

            UnityEngine.UI.Image backgroundImg = btn.GetComponent<UnityEngine.UI.Image>();
            backgroundImg.sprite = tabRightChecked;
        }

        private void TabPanelYoutubersOnClick(UnityEngine.UI.Button btn)
        {
            RefreshTabPanelButtonBackgroundImg(btn.name);
            btn.GetComponentInChildren<UnityEngine.UI.Text>().color = new Color(0.21f, 0.50f, 0.56f, 1.0f);

            UnityEngine.UI.Image backgroundImg = btn.GetComponent<UnityEngine.UI.Image>();
            // Uses the same right-end checked sprite as the Rewards tab.
            backgroundImg.sprite = tabRightChecked;
        }

        /// <summary>
        /// Resets every tab's text to white and gives the normal sprite to every tab except the one
        /// named btnName, whose sprite the caller sets. The YouTubers text is then set to orange,
        /// so it stays orange unless it is the clicked tab, whose caller overwrites the colour with
        /// teal.
        /// </summary>
        private void RefreshTabPanelButtonBackgroundImg(string btnName)
        {
            foreach (UnityEngine.UI.Button tabButton in tabPanelButtons)
            {
                tabButton.GetComponentInChildren<UnityEngine.UI.Text>().color = new Color(1.0f, 1.0f, 1.0f, 1.0f);

                switch (tabButton.name)
                {
                    case "TabPanelOwnedButton":
                        if (btnName != tabButton.name)
                        {
                            UnityEngine.UI.Image backgroundImg = tabButton.GetComponent<UnityEngine.UI.Image>();
                            backgroundImg.sprite = tabLeftNormal;
                        }
                        break;
                    case "TabPanelSpinnersButton":
                        if (btnName != tabButton.name)
                        {
                            UnityEngine.UI.Image backgroundImg = tabButton.GetComponent<UnityEngine.UI.Image>();
                            backgroundImg.sprite = tabMiddleNormal;
                        }
                        break;
                    case "TabPanelRewardsButton":
                        if (btnName != tabButton.name)
                        {
                            UnityEngine.UI.Image backgroundImg = tabButton.GetComponent<UnityEngine.UI.Image>();
                            backgroundImg.sprite = tabRightNormal;
                        }
                        break;
                    case "TabPanelYoutubersButton":
                        tabButton.GetComponentInChildren<UnityEngine.UI.Text>().color = new Color(1f, 0.58f, 0.12f, 1.0f);
                        if (btnName != tabButton.name)
                        {
                            UnityEngine.UI.Image backgroundImg = tabButton.GetComponent<UnityEngine.UI.Image>();
                            backgroundImg.sprite = tabRightNormal;
                        }
                        break;
                    default:
                        Debug.Log("error: unknow tab panel button name");
                        break;
                }
            }
        }

        /// <summary>
        /// Builds all four lists synchronously in one call, fetching each list just before building
        /// its view, and then marks the shop initialised. The loading overlay is created under the
        /// object named Canvas and destroyed at the end of the same call.
        /// </summary>
        public void InitSkinShop()
        {
            Loading intance = Instantiate(loadingUIPrefab, GameObject.Find("Canvas").gameObject.transform);

            GetSpinnersSkinList();
            InitSpinnersSkinView();

            GetRewardsSkinList();
            InitRewardsSkinView();

            GetYoutubersSkinList();
            InitYoutubersSkinView();

            GetOwnedSkinList();
            InitOwnedSkinView();

            isInit = true;

            Destroy(intance.gameObject);
        }

        public void RefreshSkinShop()
        {
            // Destroys every tracked item and then rebuilds all four lists; because destruction is
            // deferred to the end of the frame, old and new items coexist until then.
            foreach (GameObject item in spinHandle)
            {
                GameObject.Destroy(item);
            }

            InitSkinShop();
        }

        //在皮肤商店界面出现之前，需要刷新登录状态，并判断是否需要初始化
        public void ShowSkinShop()
        {
            // The login state is refreshed on every show, so the first build uses the current
            // value.
            UpdateIsLogin();

            if (!isInit)
            {
                InitSkinShop();

                // Moves the owned panel to the end of its parent's children, which in uGUI draws
                // it above its siblings.
                this.tabPanelOwned.transform.SetAsLastSibling();
            }
        }
          
        public void HideSkinShop()
        {
            gameBehavior.HideSkinShop();
        }

        public void ShowVideoAd()
        {
            // Only logged-in users get a rewarded video; a new one is requested right after
            // showing, so the next one is preloaded.
            if (UserModule.Instance.IsLogin)
            {
                GoogleMobileAdsManager.Instance.ShowRewardBasedVideo();
                GoogleMobileAdsManager.Instance.RequestRewardBasedVideo();
            }
        }

    }
}

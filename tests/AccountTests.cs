/*
 * Drives the built start scene through clicks and frames against the local game server. It checks
 * login and logout on three platforms, the user panel, sharing, the skin shop tabs, the upgrade
 * prompt, reward videos and region ordering. Most tests first call Start, which starts the server
 * at a given version, builds the scene and runs frames until the shop holds Spinner items, so
 * later steps don't race the shop's loading. Assertions read scene paths and module state after
 * the frames have run.
 */
using System.Collections.Generic;
using System.Linq;
using AssemblyCSharp;
using cn.sharesdk.unity3d;
using GoogleMobileAds.Api;
using Next.Network;
using Services;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// What a player does with the account, the shop, sharing, ads, the upgrade prompt and
/// matchmaking, against the stand-in backend.
/// </summary>
public class AccountTests : Harness
{
    /// <summary>
    /// The version is handed to the server: the upgrade test passes 2 to get the prompt and 1 to
    /// get none. The wait on the Spinner category makes sure the shop's item list has loaded before
    /// any step that reads it.
    /// </summary>
    private void Start(uint version = 1)
    {
        StartServer(version);
        Build();
        Until(() => ShopModule.Instance.GetCategoryList("Spinner").Count > 0);
    }

    [Fact]
    public void SocialLoginOnThreePlatformsRefusalLogoutAndRestoreAtStart()
    {
        Start();
        var names = new List<string>();
        foreach (string platform in new[] { "QQ", "Weibo", "Wechat" })
        {
            // The handler name is built from the platform, e.g. OnWeiboLoginClick. Each round logs
            // out fully, so the next platform starts from the login panel.
            Login("On" + platform + "LoginClick");
            Assert.False(Active(START_UI + "/LoginUI"));
            names.Add(UserModule.Instance.GetName());
            Click(START_UI, "OnLogoutClick");
            Assert.True(Active(START_UI + "/LogoutUI"));
            // Cancelling the logout dialog keeps the session; only OnLogoutCheck ends it and
            // brings the login panel back.
            Click(START_UI, "OnLogoutCancel");
            Assert.True(UserModule.Instance.IsLogin);
            Click(START_UI, "OnLogoutClick");
            Click(START_UI, "OnLogoutCheck");
            Assert.False(UserModule.Instance.IsLogin);
            Assert.True(Active(START_UI + "/LoginUI"));
        }
        // Each name is the platform plus a count that rises with each login in this run, so the
        // loop's order fixes the expected list.
        Assert.Equal(new[] { "qq_1", "weibo_2", "wechat_3" }, names);

        Login("OnWeiboLoginClick");
        // A second login click while already logged in changes nothing: after 0.3 s of frames the
        // Weibo account is still the one in use.
        Click(START_UI, "OnQQLoginClick");
        Run(0.3);
        Assert.Equal("weibo_2", UserModule.Instance.GetName());

        // Restart drops the scene and the statics but keeps PlayerPrefs, so the login comes back
        // without a click and the login panel stays hidden.
        Restart();
        Build();
        Until(() => UserModule.Instance.IsLogin);
        Assert.Equal("weibo_2", UserModule.Instance.GetName());
        Assert.False(Active(START_UI + "/LoginUI"));
    }

    [Fact]
    public void UserInfoShowsNameLevelAndExperienceBarWhileLoggedIn()
    {
        Start();
        // The user panel is absent until a login.
        Assert.False(Active(START_UI + "/UserInfo/UserInfoView"));
        Login();
        // The experience is written straight into the stored user info, and one frame lets the
        // panel redraw. For 50 experience at level 1 the bar width is expected at 55, compared to
        // three decimals.
        UserModule.Instance.GetUserInfo().experience = 50;
        EngineLoop.RunFrame();
        Assert.Equal("qq_1", Text(START_UI + "/UserInfo/UserInfoView/UserName"));
        Assert.Equal("1", Text(START_UI + "/UserInfo/UserInfoView/Level"));
        Assert.Equal(55f, Find(START_UI + "/UserInfo/UserInfoView/Progress").GetComponent<RectTransform>().sizeDelta.x, 3);
    }

    [Fact]
    public void ShareGoesToQQWeiboAndWechatOnly()
    {
        Start();
        // The list also passes qzone and an upper-case QQ; only the three lower-case names produce
        // a share, and the shares keep call order.
        foreach (string platform in new[] { "qq", "weibo", "wechat", "qzone", "QQ" })
        {
            LoginAndShareManager.Instance().OnShare(platform);
        }
        ShareSDK sdk = ManagerCenter.shareSdk;
        // The ShareSDK component on the start screen is the same object ManagerCenter hands out.
        Assert.Same(Find(START_UI).GetComponent<ShareSDK>(), sdk);
        Assert.Equal(new[] { PlatformType.QQ, PlatformType.SinaWeibo, PlatformType.WeChat }, sdk.shared.Select(s => s.Key));
        Assert.Equal(ContentType.Webpage, sdk.shared[0].Value["type"]);
    }

    [Fact]
    public void ShareButtonOfTheRespawnScreenShares()
    {
        Start();
        // ShowShareChannels on the camera brings up the respawn screen, whose share button then
        // takes the platform name as its argument.
        Click(CAMERA, "ShowShareChannels");
        Click(RESPAWN_UI, "OnShareClick", "wechat");
        Assert.Equal(PlatformType.WeChat, ManagerCenter.shareSdk.shared.Single().Key);
    }

    [Fact]
    public void SkinShopTabsOwnedRecommendStylingLoginRefreshAndHide()
    {
        Start();
        Click(START_UI, "ShowSkinShop");
        Assert.True(Active(SKIN_SHOP));
        // Before login nothing is owned and the spinner item shows its lock; the recommend panel
        // appears only after a frame has run.
        Assert.Equal(new[] { "Classic", "Golden" }, Items("Spinners"));
        Assert.Equal(new[] { "Moon" }, Items("Rewards"));
        Assert.Equal(new[] { "Creator" }, Items("Youtubers"));
        Assert.Empty(Items("Owned"));
        Assert.True(Active(SKIN_SHOP + "/TabPanelSpinners/SpinnersContent/SkinListItem(Clone)/Lock"));
        EngineLoop.RunFrame();
        Assert.True(Active("Canvas/Recommend(Clone)"));

        // Invoking the tab button restyles both it and its neighbour: the Spinners tab gets the
        // checked sprite and a coloured label, and Owned gets its normal sprite.
        Button spinners = Find(SKIN_SHOP + "/TabPanelSpinners/TabPanelSpinnersButton").GetComponent<Button>();
        spinners.onClick.Invoke();
        Assert.Equal("btn_spinners_middle_checked", spinners.GetComponent<Image>().sprite.name);
        Assert.Equal("btn_spinners_left_normal", Find(SKIN_SHOP + "/TabPanelOwned/TabPanelOwnedButton").GetComponent<Image>().sprite.name);
        Assert.Equal(new Color(0.21f, 0.50f, 0.56f, 1.0f), spinners.GetComponentInChildren<Text>().color);

        // Logging in makes Classic owned and lifts the lock. Pushing a user with items 1 and 7
        // through UpdateUserInfo, then running a frame, adds Golden.
        Login();
        EngineLoop.RunFrame();
        Assert.Equal(new[] { "Classic" }, Items("Owned"));
        Assert.False(Active(SKIN_SHOP + "/TabPanelSpinners/SpinnersContent/SkinListItem(Clone)/Lock"));
        Assert.Equal("skin_1", Find(SKIN_SHOP + "/TabPanelOwned/OwnedContent/SkinListItem(Clone)/Skin").GetComponent<Image>().sprite.name);
        UserModule.Instance.UpdateUserInfo(new AssemblyCSharp.Api.User { key = UserModule.Instance.GetUserKey(), items = new List<int> { 1, 7 } });
        EngineLoop.RunFrame();
        Assert.Equal(new[] { "Classic", "Golden" }, Items("Owned"));

        // Once the recommend panel has been hidden, reopening the shop does not bring it back.
        Click(SKIN_SHOP, "HideSkinShop");
        Assert.False(Active(SKIN_SHOP));
        Click(CAMERA, "HideRecommendPannel");
        Click(START_UI, "ShowSkinShop");
        EngineLoop.RunFrame();
        Assert.False(Active("Canvas/Recommend(Clone)"));
    }

    /// <summary>
    /// Returns the names of the tab's list items in child order, counting only active children, so
    /// entries that have been hidden are left out.
    /// </summary>
    private static List<string> Items(string tab)
    {
        Transform content = Find(SKIN_SHOP + "/TabPanel" + tab).transform.Find(tab + "Content");
        return Enumerable.Range(0, content.childCount).Select(i => content.GetChild(i))
            .Where(item => item.gameObject.activeSelf).Select(item => item.Find("Name").GetComponent<Text>().text).ToList();
    }

    [Fact]
    public void UpgradePromptOpensTheAppStoreForANewerVersionOnly()
    {
        // Server version 2 brings up the upgrade UI, and its button opens the store link.
        Start(2);
        Until(() => Active("Canvas/UpgradeUI(Clone)"));
        Click("Canvas/UpgradeUI(Clone)", "OpenAppStore");
        Assert.Equal("https://store.example/app", Application.LastOpenedUrl);

        // The scene is reset and the server is restarted at version 1 without calling Restart;
        // half a second of frames must then pass with no prompt.
        EngineLoop.Reset();
        StopServer();
        Start(1);
        Run(0.5);
        Assert.False(Active("Canvas/UpgradeUI(Clone)"));
    }

    [Fact]
    public void RewardVideoIsRequestedOnLoginAndShownFromTheStartScreenAndShop()
    {
        // Logging in requests a reward video, and showing it leaves none loaded. After each later
        // show, from the start screen or from the shop, a video is loaded again.
        Start();
        Login();
        Assert.True(RewardBasedVideoAd.Instance.IsLoaded());
        GoogleMobileAdsManager.Instance.ShowRewardBasedVideo();
        Assert.False(RewardBasedVideoAd.Instance.IsLoaded());

        Click(START_UI, "showVideoAd");
        Assert.True(RewardBasedVideoAd.Instance.IsLoaded());
        Click(CAMERA, "ShowSkinShop");
        Click(SKIN_SHOP, "ShowVideoAd");
        Assert.True(RewardBasedVideoAd.Instance.IsLoaded());
    }

    [Fact]
    public void RegionsArePreferredByLatency()
    {
        // No scene is built: attaching the engine loop is enough to run the matchmaking request.
        // The regions come back fast before slow, and the first region's ipv4 carries the local
        // host with port 80.
        StartServer();
        EngineLoop.Attach();
        M28n.BASE_URL = "http://127.0.0.1";
        List<Region> regions = null;
        M28n.FindServerPreference("game", result => regions = result);
        Until(() => regions != null);
        Assert.Equal(new[] { "fast", "slow" }, regions.Select(r => r.id));
        Assert.Equal("127.0.0.1:80", regions[0].ipv4);
    }
}

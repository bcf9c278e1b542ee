// The host's scene: what the Unity scene and its prefabs hold for the scripts, built in code.
// Only the objects, components and field links that the scripts look up are made. Prefab
// templates stay under an inactive holder and are registered as "PrefabsAssets/<name>".
using System;
using System.Reflection;
using AssemblyCSharp;
using Next.EntityPkg;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class SceneBuilder
{
    /// <summary>
    /// The inactive holder for every template; Build creates it before any Prefab or Template call
    /// parents under it.
    /// </summary>
    private static GameObject prefabs;

    /// <summary>
    /// Builds the scene on the calling thread, which then runs the frames. The main camera is
    /// activated last, as its scripts look up the canvas and the prefabs.
    /// </summary>
    public static void Build()
    {
        // Attach runs before the first GameObject is made here.
        EngineLoop.Attach();
        GameObject canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
        // The canvas is 1920 by 1080, anchored at 0,0.
        Rect(canvas, 0, 0, 1920, 1080);

        prefabs = new GameObject("Prefabs");
        // The holder is deactivated before any template is added, so no template is ever active in
        // the hierarchy.
        prefabs.SetActive(false);
        // Orb and WhirlPool are non-UI templates with plain Transforms; they are kept for the
        // Background below.
        GameObject orb = Prefab("Orb", false, typeof(SpriteRenderer), typeof(ModelBehaviour));
        GameObject whirlPool = Prefab("WhirlPool", false, typeof(SpriteRenderer), typeof(ModelBehaviour));
        BuildStartUI();
        BuildRespawnAndShareUI();
        BuildInGameUI();
        BuildSkinShopUI();
        Prefab("TipsPanel", true, typeof(Animator), typeof(TipsPanel));
        // NoticeUI's WebView child sits at 160,-90 with a size of 1600 by 900.
        Child(Prefab("NoticeUI", true), "WebView", 160, -90, 1600, 900, typeof(WebView));
        Prefab("UpgradeUI", true, typeof(UpgradeUI));
        Prefab("Recommend", true);
        Prefab("GetSkinUI", true);
        Prefab("LoadingUI", true);
        BuildPlayer();

        StartUIBackground background = new GameObject("Background").AddComponent<StartUIBackground>();
        // The Background's fields point at the registered templates under the holder, not at
        // copies.
        background.orb = orb;
        background.whirlPool = whirlPool;

        GameObject camera = new GameObject("Main Camera");
        // The camera stays inactive while its three components are added, so its scripts are not
        // started until it is activated after the rest of the scene exists.
        camera.SetActive(false);
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        camera.AddComponent<GameMainController>();
        camera.AddComponent<GameBehaviour>();
        camera.SetActive(true);
    }

    private static void BuildStartUI()
    {
        GameObject root = Prefab("StartUI", true, typeof(StartUI));
        StartUI startUI = root.GetComponent<StartUI>();
        Child(root, "TipsButton");
        Child(root, "NormalVideoButton");
        Child(root, "AddCoinsVideoAd");
        startUI.loginUI = Child(root, "LoginUI");
        startUI.logoutUI = Child(root, "LogoutUI");
        // The logout view starts hidden, while the login view stays active.
        startUI.logoutUI.SetActive(false);
        startUI.musicBtn = Child(root, "MusicButton", typeof(Image));
        startUI.nameInput = Child(root, "NameInput", typeof(InputField)).GetComponent<InputField>();
        // The dialog template sits under the holder, not under StartUI, so it stays inactive.
        startUI.dialog = Template("ObtainItemDialog", typeof(ObtainItemDialog)).GetComponent<ObtainItemDialog>();

        GameObject userInfoObject = Child(root, "UserInfo", typeof(UserInfo));
        UserInfo userInfo = userInfoObject.GetComponent<UserInfo>();
        userInfo.userInfoView = Child(userInfoObject, "UserInfoView");
        userInfo.userNameText = Text(userInfo.userInfoView, "UserName");
        userInfo.levelText = Text(userInfo.userInfoView, "Level");
        // The progress bar is a 110 by 20 Image at 0,0 inside UserInfoView.
        userInfo.progressImg = Child(userInfo.userInfoView, "Progress", 0, 0, 110, 20, typeof(Image)).GetComponent<Image>();
    }

    private static void BuildRespawnAndShareUI()
    {
        GameObject root = Prefab("RespawnAndShareUI", true, typeof(RespawnAndShareUI));
        RespawnAndShareUI ui = root.GetComponent<RespawnAndShareUI>();
        ui.experienceText = Text(root, "Experience");
        ui.coinsText = Text(root, "Coins");
        ui.levelsText = Text(root, "Levels");
        ui.rankText = Text(root, "Rank");
    }

    private static void BuildInGameUI()
    {
        GameObject root = Prefab("InGameUI", true);
        GameObject rankingObject = Child(root, "RankingList", typeof(RankingListBehaviour));
        RankingListBehaviour ranking = rankingObject.GetComponent<RankingListBehaviour>();
        ranking.rankingListContent = Child(rankingObject, "Content");
        // The ranking item's three Text fields are private, so they are set by name with SetField.
        GameObject itemObject = Template("RankingListItem", typeof(RankingListItem));
        RankingListItem item = itemObject.GetComponent<RankingListItem>();
        item.myColor = new Color(1f, 0.8f, 0f, 1f);
        SetField(item, "ranking", Text(itemObject, "Ranking"));
        SetField(item, "displayName", Text(itemObject, "Name"));
        SetField(item, "rpm", Text(itemObject, "Dots"));
        ranking.rankingListItemPref = item;

        GameObject miniMap = Child(root, "MiniMap", typeof(PositionViewer));
        // The minimap's marker is a SpriteRenderer child of MiniMap.
        miniMap.GetComponent<PositionViewer>().PosPoint = Child(miniMap, "PosPoint", typeof(SpriteRenderer));
        Child(root, "Joystick", typeof(JoystickBehaviour));
    }

    private static void BuildSkinShopUI()
    {
        GameObject root = Prefab("SkinShopUI", true, typeof(SkinShop));
        SkinShop shop = root.GetComponent<SkinShop>();
        // Each call fills one tab's panel through out and returns that tab's content view.
        shop.ownedSkinContenView = TabPanel(root, "Owned", out shop.tabPanelOwned);
        shop.spinnersSkinContentView = TabPanel(root, "Spinners", out shop.tabPanelSpinners);
        shop.rewardsSkinContenView = TabPanel(root, "Rewards", out shop.tabPanelRewards);
        shop.youtubersSkinContentView = TabPanel(root, "Youtubers", out shop.tabPanelYoutubers);

        GameObject itemObject = Template("SkinListItem", typeof(SkinListItem));
        SkinListItem item = itemObject.GetComponent<SkinListItem>();
        item.nameText = Text(itemObject, "Name");
        item.skinImage = Child(itemObject, "Skin", typeof(Image)).GetComponent<Image>();
        item.lockView = Child(itemObject, "Lock");
        shop.skinListItemPrefab = item;
        shop.loadingUIPrefab = Template("Loading", typeof(Loading)).GetComponent<Loading>();
    }

    /// <summary>
    /// A tab panel holds its button (named as SkinShop looks it up) and its list's content view.
    /// </summary>
    private static GameObject TabPanel(GameObject shop, string tab, out GameObject panel)
    {
        // For the tab "Owned", this builds TabPanelOwned, holding TabPanelOwnedButton with a Text
        // reading "Owned", and OwnedContent.
        panel = Child(shop, "TabPanel" + tab);
        GameObject button = Child(panel, "TabPanel" + tab + "Button", typeof(Button), typeof(Image));
        Text(button, "Text").text = tab;
        return Child(panel, tab + "Content");
    }

    private static void BuildPlayer()
    {
        // The player is a non-UI template, so its parts are World children without RectTransforms.
        GameObject root = Prefab("PlayerPref", false, typeof(PlayerBehaviour));
        PlayerBehaviour player = root.GetComponent<PlayerBehaviour>();
        player.Name = World(root, "Name", typeof(TextMeshPro));
        player.Score = World(root, "Score", typeof(TextMesh));
        player.player = World(root, "Player", typeof(SpriteRenderer), typeof(SpriteOutline));
        player.playerUnder = World(root, "PlayerUnder", typeof(SpriteRenderer));
        player.outProtect = World(root, "OutProtect", typeof(SpriteRenderer));
    }

    /// <summary>
    /// A template under the holder, registered for Resources.Load.
    /// </summary>
    private static GameObject Prefab(string name, bool ui, params Type[] components)
    {
        // A UI template gets a RectTransform through Template, while any other template is a plain
        // World child; both sit under the holder under the key "PrefabsAssets/" plus its name.
        GameObject prefab = ui ? Template(name, components) : World(prefabs, name, components);
        Resources.RegisterPrefab("PrefabsAssets/" + name, prefab);
        return prefab;
    }

    /// <summary>
    /// A UI template under the holder that a script's field points at.
    /// </summary>
    private static GameObject Template(string name, params Type[] components)
    {
        return Child(prefabs, name, components);
    }

    private static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        // Without a rect, a child is 100 by 100 at 0,0.
        return Child(parent, name, 0, 0, 100, 100, components);
    }

    private static GameObject Child(GameObject parent, string name, float x, float y, float width, float height, params Type[] components)
    {
        // Only the RectTransform is added through World; the other components follow after the
        // rect is set.
        GameObject child = World(parent, name, typeof(RectTransform));
        Rect(child, x, y, width, height);
        foreach (Type type in components)
        {
            child.AddComponent(type);
        }
        return child;
    }

    /// <summary>
    /// The scripts are added once the object is under its parent, so that a template under the
    /// inactive holder gets no messages.
    /// </summary>
    private static GameObject World(GameObject parent, string name, params Type[] components)
    {
        GameObject child = new GameObject(name);
        // With worldPositionStays false, the child keeps its default local position, rotation and
        // scale under the parent.
        child.transform.SetParent(parent.transform, false);
        foreach (Type type in components)
        {
            child.AddComponent(type);
        }
        return child;
    }

    private static Text Text(GameObject parent, string name)
    {
        return Child(parent, name, typeof(Text)).GetComponent<Text>();
    }

    private static void Rect(GameObject obj, float x, float y, float width, float height)
    {
        RectTransform rect = obj.GetComponent<RectTransform>();
        rect.anchoredPosition = new Vector2(x, y);
        rect.sizeDelta = new Vector2(width, height);
    }

    /// <summary>
    /// Sets a private [SerializeField] field, as Unity's serialization does.
    /// </summary>
    private static void SetField(object target, string name, object value)
    {
        // GetField returns null for a name with no private instance field, and SetValue then
        // throws a NullReferenceException.
        target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}

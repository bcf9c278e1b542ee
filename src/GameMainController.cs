/*
 * Creates and switches the game's screens on the canvas and reacts to game events. OnEnable
 * instantiates the UI prefabs under the Canvas, shows only the start screen, finds GameBehaviour
 * on the main camera, and checks whether an upgrade is available. When GameBehaviour is enabled it
 * sends OnGameEnable, which registers a Dead RPC handler, an enter-world handler and an
 * account-session listener. OnGameDisable removes the first two, and the listener is removed only
 * in OnDisable. A round starts by enabling GameBehaviour and ends by disabling it, and the other
 * public methods show or hide single panels.
 */
using UnityEngine;
using UnityEngine.UI;
using Next.Packets;
using Next.UI;
using AssemblyCSharp;
using System;

public class GameMainController : MonoBehaviour
{
    private const string TAG = "GameMainController";
    /// <summary>
    /// Set in OnEnable from the main camera. Both components therefore live on the same object,
    /// which is also where the OnGameEnable and OnGameDisable messages arrive.
    /// </summary>
    private GameBehaviour gameBehavior;
    private Canvas canvas;
    private GameObject startGameUI;
    private GameObject respawnAndShareUI;
    private GameObject loginVideoAdUI;
    private GameObject normalVideoAdUI;
    private GameObject inGameUI;
    private GameObject skinShopUI;
    private GameObject tipsPanelUI;
    private GameObject recommendPanelUI;
    private GameObject weChatSkinPanelUI;
    private GameObject tipsButton;
    private GameObject noticeUI;
    private GameObject upgradeUI;
    private UpgradeUI upgradeUIBehaviour;

    public bool mBackgroundMusicOpen = true;

    void Awake()
    {
    }

    void OnEnable()
    {
        Debug.Log("GameMainController OnEnable");
        // Needs a GameObject named "Canvas". If none exists, Find returns null and GetComponent
        // throws.
        canvas = GameObject.Find("Canvas").GetComponent<Canvas>();
        startGameUI = Instantiate(Resources.Load("PrefabsAssets/StartUI"), canvas.transform) as GameObject;
        respawnAndShareUI = Instantiate(Resources.Load("PrefabsAssets/RespawnAndShareUI"), canvas.transform) as GameObject;
        inGameUI = Instantiate(Resources.Load("PrefabsAssets/InGameUI"), canvas.transform) as GameObject;
        skinShopUI = Instantiate(Resources.Load("PrefabsAssets/SkinShopUI"), canvas.transform) as GameObject;
        tipsPanelUI = Instantiate(Resources.Load("PrefabsAssets/TipsPanel"), canvas.transform) as GameObject;
        noticeUI = Instantiate(Resources.Load("PrefabsAssets/NoticeUI"), canvas.transform) as GameObject;
        upgradeUI = Instantiate(Resources.Load("PrefabsAssets/UpgradeUI"), canvas.transform) as GameObject;
        upgradeUIBehaviour = upgradeUI.GetComponent<UpgradeUI>();
        // The web view inside the notice panel is given the canvas reference.
        noticeUI.GetComponentInChildren<WebView>().canvas = this.canvas;
        startGameUI.SetActive(true);
        respawnAndShareUI.SetActive(false);
        inGameUI.SetActive(false);
        skinShopUI.SetActive(false);
        tipsPanelUI.SetActive(false);
        noticeUI.SetActive(false);
        upgradeUI.SetActive(false);

        // These three children are looked up by name under the start screen, so renaming them in
        // the prefab breaks this lookup.
        tipsButton = startGameUI.transform.Find("TipsButton").gameObject;
        tipsButton.SetActive(true);

        normalVideoAdUI = startGameUI.transform.Find("NormalVideoButton").gameObject;
        normalVideoAdUI.SetActive(false);

        //登录后显示
        loginVideoAdUI = startGameUI.transform.Find("AddCoinsVideoAd").gameObject;
        loginVideoAdUI.SetActive(false);

        recommendPanelUI = Instantiate(Resources.Load("PrefabsAssets/Recommend"), canvas.transform) as GameObject;
        recommendPanelUI.SetActive(false);

        weChatSkinPanelUI = Instantiate(Resources.Load("PrefabsAssets/GetSkinUI"), canvas.transform) as GameObject;
        weChatSkinPanelUI.SetActive(false);

        gameBehavior = Camera.main.GetComponent<GameBehaviour>();

        // Any error skips the check without a message. Otherwise the number in the "version" text
        // asset is compared with the server's versionCode. For example, local 12 and server 15
        // fill and show the upgrade panel, while local 15 against server 15 leaves it hidden.
        // Non-numeric text makes Convert.ToUInt32 throw.
        Apis.GetUpgradeInfo("taptap", "android", delegate (Exception err, AssemblyCSharp.Api.UpgradeInfo info)
        {
            if (err != null)
            {
                return;
            }
            TextAsset version = Resources.Load<TextAsset>("version");
            uint version_code = Convert.ToUInt32(version.text);
            if (version_code < info.versionCode)
            {
                upgradeUIBehaviour.SetInfo(info);
                upgradeUI.SetActive(true);
            }
        });
    }

    /// <summary>
    /// Reached by SendMessage from GameBehaviour.OnEnable after the game exists, so these
    /// registrations have a game to attach to.
    /// </summary>
    void OnGameEnable()
    {
        Debug.Log("GameMainController OnGameEnable");
        gameBehavior.AddRpcHandler("Dead", OnPlayerDeath);
        gameBehavior.AddEnterWorldHandler(OnEnterWorld);
        // Unlike the two handlers above, this listener is removed in OnDisable, not in
        // OnGameDisable.
        RpcSignal.accountSessionRpcSignal.AddListener(OnAccountSession);
    }


    /// <summary>
    /// Enabling runs GameBehaviour.OnEnable, which creates the game, so EnterGame finds a game to
    /// use.
    /// </summary>
    public void StartGame(string name)
    {
        gameBehavior.enabled = true;
        gameBehavior.StartGame(name);
    }

    /// <summary>
    /// Disabling GameBehaviour tears down the game through its OnDisable. The stored session and
    /// rank are then cleared.
    /// </summary>
    public void CancelRespawn()
    {
        respawnAndShareUI.SetActive(false);
        startGameUI.SetActive(true);
        inGameUI.SetActive(false);
        gameBehavior.enabled = false;
        GameModule.Instance.AccountSession = null;
        GameModule.Instance.ClearRank();
    }

    /// <summary>
    /// Only schedules a respawn request. The UI changes later, when SetPlayerTick sees the player
    /// alive and calls OnRespawned.
    /// </summary>
    public void Respawn()
    {
        Debug.Log("Respawn");
        gameBehavior.game.inputPacketScheduler.ScheculeRespawn(1);

    }

    public void OnRespawned()
    {
        startGameUI.SetActive(false);
        respawnAndShareUI.SetActive(false);
        inGameUI.SetActive(true);

        //game component
        gameBehavior.ActivePlayer();

        GameModule.Instance.AccountSession = null;
        GameModule.Instance.ClearRank();
    }

    /// <summary>
    /// Nothing happens when allowed is 0. Otherwise the uid is registered as an account, and after
    /// the screen switch the login and texture RPCs are sent. Both do nothing for users who are not
    /// logged in.
    /// </summary>
    private void OnEnterWorld(EnterWorldRespond data)
    {
        if (data.allowed != 0)
        {
            TDGAAccount gaAccount = TDGAAccount.SetAccount(data.uid.ToString());
            gaAccount.SetAccountName(data.effectiveDisplayName);
            gaAccount.SetAccountType(AccountType.REGISTERED);

            GameModule.Instance.ClearRank();

            startGameUI.SetActive(false);
            respawnAndShareUI.SetActive(false);
            inGameUI.SetActive(true);
            gameBehavior.SendLogin();
            gameBehavior.SendSetTexture();
        }
    }

    /// <summary>
    /// Shows the respawn screen with the rewards data over the hidden in-game UI.
    /// </summary>
    private void OnPlayerDeath(RpcRespond data)
    {
        Debug.Log("GameMainController OnPlayerDeath");
        respawnAndShareUI.SetActive(true);
        respawnAndShareUI.GetComponent<RespawnAndShareUI>().ShowRewardsData();
        inGameUI.SetActive(false);
    }

    /// <summary>
    /// Refreshes the rewards only while the respawn screen is visible, since the session can arrive
    /// after death.
    /// </summary>
    private void OnAccountSession(AccountSession data)
    {
        if (respawnAndShareUI.activeSelf)
        {
            respawnAndShareUI.GetComponent<RespawnAndShareUI>().ShowRewardsData();
        }

    }

    public void ShowShareChannels()
    {
        respawnAndShareUI.SetActive(true);
    }

    public void HideShareChannels()
    {
        respawnAndShareUI.SetActive(false);
    }

    /// <summary>
    /// Sent from GameBehaviour.OnDisable while game is still set, so removal through it still
    /// works.
    /// </summary>
    void OnGameDisable()
    {
        Debug.Log("GameMainController OnGameDisable");
        gameBehavior.RemoveRpcHandler("Dead", OnPlayerDeath);
        gameBehavior.RemoveEnterWorldHandler(OnEnterWorld);

    }


    void OnDisable()
    {
        Debug.Log("GameMainController OnDisable");
        RpcSignal.accountSessionRpcSignal.RemoveListener(OnAccountSession);
    }

    public void ShowSkinShop()
    {
        skinShopUI.GetComponent<SkinShop>().ShowSkinShop();
        skinShopUI.SetActive(true);

    }

    public void HideSkinShop()
    {
        skinShopUI.SetActive(false);
    }

    /// <summary>
    /// The tips button is hidden while the panel is open, and HideTipsPanel shows it again.
    /// </summary>
    public void ShowTipsPanel()
    {
        tipsPanelUI.SetActive(true);
        tipsPanelUI.GetComponent<TipsPanel>().ShowTipsPanel();
        tipsButton.SetActive(false);

    }

    public void HideTipsPanel()
    {
        tipsPanelUI.SetActive(false);
        tipsButton.SetActive(true);
    }

    public void HideNormalVideoButton()
    {
        normalVideoAdUI.SetActive(false);
    }

    public void ShowNormalVideoButton()
    {
        normalVideoAdUI.SetActive(true);
    }

    public void ShowNoticeUI()
    {
        noticeUI.SetActive(true);
    }

    public void HideNoticeUI()
    {
        noticeUI.SetActive(false);
    }

    public void HideCoinsVideoButton()
    {
        loginVideoAdUI.SetActive(false);
    }

    public void ShowCoinsVideoButton()
    {
        loginVideoAdUI.SetActive(true);
    }

    public void ShowRecommendPannel()
    {
        recommendPanelUI.SetActive(true);
    }

    public void HideRecommendPannel()
    {
        recommendPanelUI.SetActive(false);
    }

    // 退出游戏
    public void LeaveGame()
    {
        gameBehavior.SendLeaveGame();
    }


    public void ShowGetSkinPannel()
    {
        weChatSkinPanelUI.SetActive(true);
    }

    public void HideGetSkinPannel()
    {
        weChatSkinPanelUI.SetActive(false);
    }
}

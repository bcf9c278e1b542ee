/*
 * Drives the start screen: player name entry, social login and logout, the background music
 * toggle, ad buttons, and the start-game action handed to GameMainController. Awake attaches a
 * ShareSDK component and gives it to LoginAndShareManager. OnEnable and OnDisable pair the
 * login-status subscription, while Start and OnDestroy pair the item-obtained subscription. The
 * login state decides whether the login UI is visible and which ads are requested, and the music
 * preference is stored through GameModule as 0 for on and 1 for off.
 */
using UnityEngine;

using cn.sharesdk.unity3d;

using UnityEngine.UI;
using Services;
using Audio;
using AssemblyCSharp;
using AssemblyCSharp.Api;

public class StartUI : MonoBehaviour
{

    private const string TAG = "StartUI";

    private bool mBackgroundMusicOpen = true;
    private GameMainController gameBehavior;

    public GameObject loginUI;
    public GameObject logoutUI;
    public GameObject musicBtn;
    public InputField nameInput;
    public ObtainItemDialog dialog;
    /// <summary>
    /// Kept in a field so OnDestroy can remove the same delegate instance that Start added.
    /// </summary>
    private System.Action<Item, ItemObtainChannel> obtainItemListener;

    void Awake()
    {
        Debug.Log("StartUI Awake");

        gameBehavior = Camera.main.GetComponent<GameMainController>();

        ShareSDK shareSdk = gameObject.AddComponent<ShareSDK>();
        LoginAndShareManager.Instance ().setShareSdk(shareSdk);
    }

    // Use this for initialization
    void OnEnable ()
    {
        Debug.Log ("StartUI OnEnable");

        string playerName = LocalStorage.Instance ().GetPlayerName ();
        // A stored empty name leaves the input text as it was set in the scene.
        if (playerName != null && playerName.Length > 0)
        {
            nameInput.text = playerName;
        }

        updateLoginButtons (UserModule.Instance.IsLogin);

        ModuleSignal.LoginStatusChanged.AddListener (LoginStatusChanged);
    }

    void LoginStatusChanged (bool loginStatus)
    {
        Debug.Log ("LoginStatusChanged: "+ loginStatus);
        updateLoginButtons (loginStatus);
    }
    public void ShowSkinShop ()
    {
        gameBehavior.ShowSkinShop ();
    }

    public void ShowTipsPanel ()
    {
        gameBehavior.ShowTipsPanel ();
    }

    // Use this for initialization
    void Start()
    {
        Debug.Log("StartUI Start");

        // Only purchases open the obtain-item dialog; every other channel is ignored.
        obtainItemListener = delegate(Item item, ItemObtainChannel type) {

            if (type == ItemObtainChannel.BuySucceed)
            {
                ShowObtainItemDialog ();
            }
        };
        ModuleSignal.ObtainItemEvent.AddListener (obtainItemListener);

        #region Reset the Background mucic
        // 0 means music on, which matches what OnSoundBtn stores.
        if (GameModule.Instance.GetBGMusic() == 0)
        {
            AudioManager.Instance.PlayBackgoundMusic("audio/bgm");
            Sprite _image = Resources.Load("textureassets/bgmusic_normal", typeof(Sprite)) as Sprite;
            musicBtn.GetComponent<Image>().sprite = _image;
        }
        else
        {
            AudioManager.Instance.StopBackgroundMusic();
            Sprite _image = Resources.Load("textureassets/bgmusic_close", typeof(Sprite)) as Sprite;
            musicBtn.GetComponent<Image>().sprite = _image;
        }
        #endregion
    }
        

    private void ShowObtainItemDialog()
    {
        Instantiate(dialog, transform);
    }

    private void updateLoginButtons (bool loginStatus)
    {
        // When logged in, this hides the login UI and the normal video button and preloads a
        // rewarded video; when logged out, it only shows the login UI again.
        if (loginStatus)
        {
            loginUI.SetActive (false);
            gameBehavior.HideNormalVideoButton ();

            GoogleMobileAdsManager.Instance.RequestRewardBasedVideo ();
        }

        else
        {
            loginUI.SetActive (true);
        }
    }

    public void StartGameButtonClickListener()
    {
        // The first start shows the tips panel once, then stores 1 so later starts skip it.
        if (GameModule.Instance.GetFirstTime() == 0)
        {
            gameBehavior.ShowTipsPanel();
            GameModule.Instance.RestoreFirstTime(1);
        }

        string newName = nameInput.text;
        if (newName != null && newName.Length > 0)
        {
            // A count of 30 or more needs at least 10 characters, since each counts at most 3, so
            // Substring(0, 9) always has enough; for example, ten CJK characters count 30 and are
            // cut to nine.
            if (CalculateBytes(newName) >= 30)
            {
                newName = newName.Substring(0, 9);
            }
            // Only typed names are saved; an empty input gets a random name that is not stored.
            LocalStorage.Instance().SetPlayerName(newName);
        }
        else
        {
            newName = randomName();
        }

        gameBehavior.StartGame(newName);
    }

    private void RequestAd()
    {
        // Logged-in players preload a rewarded video, and everyone else preloads an interstitial.
        if (UserModule.Instance.IsLogin)
        {
            GoogleMobileAdsManager.Instance.RequestRewardBasedVideo();
        }
        else
        {
            GoogleMobileAdsManager.Instance.RequestInterstitial();
        }
    }

    /**
     *  获得字符串的字节数
     *  UTF-8编码下，汉字一般是3个字节
     *  @param name 用户名
     */
    public int CalculateBytes(string name)
    {
        int len = 0;
        foreach (char c in name.ToCharArray())
        {
            //不解的请参考unicode 与 utf-8的编码规则 汉字的范围
            if (c >= 0x4E00 && c <= 0x9FA5)
                len += 3;//UTF-8占3个字节，unicode占2个字节
            else if (c <= 0xFF)
                len++;
        }
        return len;
    }

    private string randomName()
    {
        // Random.Range with ints excludes the upper bound, so names run from U100000 to U999998.
        int i = UnityEngine.Random.Range(100000, 999999);
        return "U" + i;
    }

    public void showVideoAd()
    {

            // The next rewarded video is requested right after showing, so one is loaded for the
            // next tap.
            GoogleMobileAdsManager.Instance.ShowRewardBasedVideo();
            GoogleMobileAdsManager.Instance.RequestRewardBasedVideo();
    }

    public void ShowNoticeUI()
    {
        gameBehavior.ShowNoticeUI();
    }
    public void showInterstitialAd()
    {

    }

    public void OnQQLoginClick(){
        LoginAndShareManager.Instance ().QQLogin ();
    }

    public void OnWeiboLoginClick(){
        LoginAndShareManager.Instance ().WeiboLogin ();
    }

    public void OnWechatLoginClick()
    {
        LoginAndShareManager.Instance ().WechatLogin ();
    }
    public void OnLogoutClick ()
    {
        // Opens a confirmation that OnLogoutCheck or OnLogoutCancel closes.
        logoutUI.SetActive (true);
    }

    public void OnLogoutCheck ()
    {
        logoutUI.SetActive (false);
        LoginAndShareManager.Instance ().Logout ();
    }

    public void OnLogoutCancel ()
    {
        logoutUI.SetActive (false);
    }

    void OnDisable ()
    {
        ModuleSignal.LoginStatusChanged.RemoveListener (LoginStatusChanged);
    }

    void OnDestroy ()
    {
        ModuleSignal.ObtainItemEvent.RemoveListener (obtainItemListener);
    }

    public void OnSoundBtn()
    {
        // Flips the enabled flag, then applies the new state to playback, the button sprite and
        // the stored preference (0 on, 1 off).
        AudioManager.Instance.SetBackgroundMusicEnable(!AudioManager.Instance.BackgroundMusicEnable);
        if (AudioManager.Instance.BackgroundMusicEnable)
        {
            AudioManager.Instance.PlayBackgoundMusic("audio/bgm");

            Sprite _image = Resources.Load("textureassets/bgmusic_normal", typeof(Sprite)) as Sprite;
            musicBtn.GetComponent<Image>().sprite = _image;

            GameModule.Instance.RestoreBGMusic(0);
        }
        else
        {
            AudioManager.Instance.StopBackgroundMusic();
            Sprite _image = Resources.Load("textureassets/bgmusic_close", typeof(Sprite)) as Sprite;
            musicBtn.GetComponent<Image>().sprite = _image;

            GameModule.Instance.RestoreBGMusic(1);
        }
    }
}

/*
 * Shows the logged-in player's name, level and experience bar, and hides the whole view when
 * logged out. Start and the LoginStatusChanged signal both go through UpdateIsLogin, which rereads
 * the login state and sets the name once. While logged in, Update polls UserModule every frame for
 * experience and level and redraws the bar and the level text.
 */
using AssemblyCSharp;
using UnityEngine;
using UnityEngine.UI;

public class UserInfo : MonoBehaviour
{

    public GameObject userInfoView;
    public Text userNameText;
    public Text levelText;
    public Image progressImg;

    public int levelNum;
    public int experience;
    public bool isLogin;
    public string userName = "Player";

    // Use this for initialization
    void Start()
    {
        UpdateIsLogin();

        ModuleSignal.LoginStatusChanged.AddListener(UpdateLoginStatus);
    }

    void OnDestroy()
    {
        ModuleSignal.LoginStatusChanged.RemoveListener(UpdateLoginStatus);
    }

    // Update is called once per frame
    void Update()
    {

        // Polling every frame keeps the level and bar current without a signal; nothing is updated
        // while logged out.
        if (isLogin)
        {
            SetExperience();
            SetProgress();

            SetLevelNum();
            SetLevelText();
        }
    }

    /// <summary>
    /// The signal's argument is ignored, and the state is reread from UserModule.
    /// </summary>
    public void UpdateLoginStatus(bool isLogin)
    {
        UpdateIsLogin();
    }

    public void SetIsLogin()
    {
        this.isLogin = UserModule.Instance.IsLogin;
    }

    public void UpdateIsLogin()
    {
        SetIsLogin();

        if (isLogin)
        {
            SetUserName();
            SetUserNameText();

            ShowUserInfoUI();
        }

        else
        {
            HideUserInfoUI();
        }
    }

    public void SetExperience()
    {
        experience = UserModule.Instance.ProgressExperence;
    }

    public void SetLevelNum()
    {
        this.levelNum = UserModule.Instance.GetLevel();
    }

    public void SetUserName()
    {
        userName = UserModule.Instance.GetName();
    }

    public void SetUserNameText()
    {
        userNameText.text = userName;
    }

    public void SetLevelText()
    {
        levelText.text = levelNum.ToString();
    }

    /**
     * 设置进度条
     */
    public void SetProgress()
    {
        int requireExperence = UserModule.Instance.RequireExperence;
        float size = 0;

        // The bar width is the experience fraction times 110, so 50 of 100 gives 55; the bar's
        // current height is kept.
        size = ((float)experience / (float)requireExperence) * 100f * 1.1f;

        progressImg.rectTransform.sizeDelta = new Vector2(size, progressImg.rectTransform.rect.height);
    }

    public void ShowUserInfoUI()
    {
        userInfoView.SetActive(true);
    }

    public void HideUserInfoUI()
    {
        userInfoView.SetActive(false);
    }

}

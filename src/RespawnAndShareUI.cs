using AssemblyCSharp;
using Services;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Death screen: the rewards of the life that ended, share buttons, and the respawn and cancel
/// buttons, which call GameMainController.
/// </summary>
public class RespawnAndShareUI : MonoBehaviour
{
    public Text experienceText;
    public Text coinsText;
    public Text levelsText;
    public Text rankText;

    /// <summary>
    /// Gains read 0 until the AccountSession of this life arrives.
    /// </summary>
    public void ShowRewardsData()
    {
        AccountSession accountSession = GameModule.Instance.AccountSession;
        Session session = accountSession != null ? accountSession.session : null;
        experienceText.text = (session != null ? session.experienceGained : 0).ToString();
        coinsText.text = (session != null ? session.coinsGained : 0).ToString();
        levelsText.text = (session != null ? session.levelsGained : 0).ToString();
        rankText.text = GameModule.Instance.BestRank.ToString();
    }

    /// <summary>
    /// platform is a LoginAndShareManager provider name: "qq", "weibo" or "wechat".
    /// </summary>
    public void OnShareClick(string platform)
    {
        LoginAndShareManager.Instance().OnShare(platform);
    }
}

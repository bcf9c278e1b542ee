/*
 * Renders one leaderboard row and highlights it when it belongs to the followed player.
 */
using UnityEngine;
using UnityEngine.UI;
using AssemblyCSharp;
using Next.Game;
using Next.Packets;

public class RankingListItem : MonoBehaviour
{
    [SerializeField] private Text ranking;
    [SerializeField] private Text displayName;
    [SerializeField] private Text rpm;
    public bool isSelf = false;
    /// <summary>
    /// Both colours default to white, so own and other rows look alike until the colours are set in
    /// the Inspector.
    /// </summary>
    public Color otherColor = new Color(1,1,1,1);
    public Color myColor = new Color(1,1,1,1);
    void Start()
    {
		Debug.Log("awake mycolor:" + myColor);
    }

    void Update()
    {
        
    }

    public void UpdateValue(LeaderboardRpc data) {
        // rank is zero-based, so rank 0 is shown as 1.
        SetRanking((data.rank + 1).ToString());
        SetName(data.name);
        SetRpm(data.dots.ToString());
		// Any exception here, such as when there is no followed object, is swallowed and the row
		// gets the other players' color.
		try {
			// For the followed player's own row, the displayed rank is also passed to
			// GameModule.UpdateBestRank before the row is coloured with myColor.
			if (data.uid == Game.currentGame.followObject.GetModel().uid) {
				GameModule.Instance.UpdateBestRank(data.rank + 1);
				SetColor(true);
			} else {
				SetColor(false);
			}
		} catch (System.Exception) {
			SetColor(false);
		}
    }

	public void SetColor(bool isMe) {
		if (isMe) {
			this.ranking.color = myColor;
			this.rpm.color = myColor;
			this.displayName.color = myColor;
		} else {
			this.ranking.color = otherColor;
			this.rpm.color = otherColor;
			this.displayName.color = otherColor;
		}
	}

    public void SetRanking(string ranking)
    {
        this.ranking.text = ranking;
    }

    public void SetName(string name)
    {
        this.displayName.text = name;
    }

    public void SetRpm(string rpm)
    {
        this.rpm.text = rpm;
    }
}

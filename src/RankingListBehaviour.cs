/*
 * Shows the leaderboard as a list that can be toggled. Each leaderboard signal rewrites the rows:
 * existing RankingListItem instances are reused, more are instantiated when there are more
 * entries, and leftovers are deactivated. The button handler flips the visibility of the content
 * object, which starts hidden.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using AssemblyCSharp;
using Next.EntityPkg;
using strange.extensions.signal.impl;
using Next.Game;
using fastJSON;
using Services;

public class RankingListBehaviour : MonoBehaviour
{
    private bool rankingListShow = false;
    public RankingListItem rankingListItemPref;
    public GameObject rankingListContent;

    List<RankingListItem> dispalyList;
    Stack<RankingListItem> cacheList;
    void Start()
    {
        cacheList = new Stack<RankingListItem>();
        dispalyList = new List<RankingListItem>();
        UpdateRankingListState();
        // Subscribed in Start and removed only in OnDestroy, so rows keep updating while the list
        // is hidden.
        RpcSignal.leaderboardRpcSignal.AddListener(OnLeaderboardRpc);
    }

    void OnDestroy() {
        Debug.Log("OnDestory");
        RpcSignal.leaderboardRpcSignal.RemoveListener(OnLeaderboardRpc);
    }

    /// <summary>
    /// There is no cap on rows; every entry gets one.
    /// </summary>
    private void OnLeaderboardRpc(List<LeaderboardRpc> data) {
        
        int i = 0;
        int count = 0;
        if (data != null) 
            count = data.Count;
        for (; i < count && i < dispalyList.Count; i ++) {
            
            dispalyList[i].UpdateValue(data[i]);
            dispalyList[i].gameObject.SetActive(true);
        }
        for (; i < count; i ++) {
            RankingListItem item = Instantiate<RankingListItem>(rankingListItemPref, rankingListContent.transform);
            item.transform.SetAsLastSibling();
            item.UpdateValue(data[i]);
            dispalyList.Add(item);
        }
        for(; i < dispalyList.Count; i ++) {
            dispalyList[i].gameObject.SetActive(false);
        }
        RectTransform rt = rankingListContent.GetComponent<RectTransform>();
        // Content height is 24 per entry, e.g. ten entries give 240; hidden leftover rows are not
        // counted.
        rt.sizeDelta = new Vector2(rt.sizeDelta.x, 24 * count);
    }

    void Update()
    {
        
    }

    public void OnRankingListBtnClicked()
    {
        rankingListShow = !rankingListShow;
        UpdateRankingListState();
    }

    private void UpdateRankingListState()
    {
        if (rankingListShow)
        {
            rankingListContent.SetActive(true);
        }
        else
        {
            rankingListContent.SetActive(false);
        }
    }
}

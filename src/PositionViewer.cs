/*
 * Maintains a map overlay: the PosPoint marker follows the local player every frame, and
 * leaderboard updates place up to five extra blue markers for the listed players. Markers are
 * pooled in others and reused in order. New ones are created only when the pool is short, and
 * surplus ones are hidden.
 */
using System.Collections.Generic;
using Next.Packets;
using Next.Game;
using UnityEngine;
using AssemblyCSharp;
using UnityEngine.UI;
using strange.extensions.signal.impl;

public class PositionViewer : MonoBehaviour
{
    GameObject player;
    public GameObject PosPoint;
    List<RectTransform> others;
    RectTransform rt;

    private void Awake()
    {
        rt = PosPoint.GetComponent<RectTransform>();
        others = new List<RectTransform>();
    }

    void LateUpdate()
    {
        player = Camera.main.GetComponent<GameBehaviour>().getPlayer();
        if (player == null)
            return;
        
        // The player's world x and y are used directly as the marker's anchored position, while
        // leaderboard markers go through Game.GetClientX/GetClientY.
        rt.anchoredPosition = new Vector2(player.transform.position.x, player.transform.position.y);
    }

    private void OnLeaderboardRpc(List<LeaderboardRpc> data) {
        if (others != null) {
            int i = 0;
            int count = 0;
            if (data != null) 
                count = data.Count;
            // E.g. eight rows with three pooled markers: three are reused, two are cloned from
            // PosPoint and none are hidden; a later two-row update hides the other three.
            if (count > 5)
                count =5;
            for (; i < count && i < others.Count; i ++) {
                others[i].gameObject.SetActive(true);
                float x = Game.GetClientX(data[i].x);
                float y = Game.GetClientY(data[i].y);
                others[i].anchoredPosition = new Vector2(x, y);
            }
            for (; i < count; i ++) {
                GameObject go = Instantiate(PosPoint, this.gameObject.transform);
                RectTransform mRt = go.GetComponent<RectTransform>();
                SpriteRenderer renderer = go.GetComponent<SpriteRenderer>();
                float x = Game.GetClientX(data[i].x);
                float y = Game.GetClientY(data[i].y);
                mRt.anchoredPosition = new Vector2(x, y);
                renderer.color = Color.blue;
                others.Add(mRt);
            }
            for(; i < others.Count; i ++) {
                others[i].gameObject.SetActive(false);
            }
        }
    }
    private void OnDisable() {
        RpcSignal.leaderboardRpcSignal.RemoveListener(OnLeaderboardRpc);
    }
    /// <summary>
    /// Subscription follows the enabled state, so a disabled viewer misses updates.
    /// </summary>
    private void OnEnable() {
        RpcSignal.leaderboardRpcSignal.AddListener(OnLeaderboardRpc);
    }
}

/*
 * Plays the world against a local server started by the harness. Each test starts the server,
 * builds the scene and joins by name, and some also join extra clients over their own sockets. It
 * then waits with Until for ticks to reach the followed entity and checks the views, the HUD, the
 * respawn screen and the stored data. The private helpers read the shared Game state: the followed
 * entity's model, its last two ticks, and active root objects by name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Threading;
using AssemblyCSharp;
using Next.EntityPkg;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// What a player does in the world, against the stand-in server.
/// </summary>
public class WorldTests : Harness
{
    /// <summary>
    /// The refused-join test calls StartServer and Build itself so that it can pass its own server
    /// arguments.
    /// </summary>
    private void Start()
    {
        StartServer();
        Build();
    }

    private static GameObject PlayerView()
    {
        // The local player's view is the model of the entity the game follows.
        return Game.followObject.GetModel().gameObject;
    }

    private static Next.Packets.Entity PlayerTick()
    {
        // The target tick is the newest server state of the followed entity, and GetFromTick is
        // the one before it.
        return Game.followObject.GetTargetTick();
    }

    private static List<GameObject> Roots(string name)
    {
        // Only active roots count, so views that are hidden but not destroyed drop out of the
        // count.
        return EngineLoop.GetRootObjects().Where(o => o.name == name && o.activeSelf).ToList();
    }

    [Fact]
    public void StartGameCutsLongNamesShowsTipsOnceAndJoins()
    {
        Start();
        // A ten-character name is cut to its first nine characters, both in storage and in the
        // name the server sends back.
        Join("一二三四五六七八九十");

        Assert.Equal("一二三四五六七八九", LocalStorage.Instance().GetPlayerName());
        Assert.Equal("一二三四五六七八九", PlayerTick().name);
        Assert.False(Active(START_UI));
        Assert.True(Active("Canvas/TipsPanel(Clone)"));
        // Showing the tips on the first join sets the first-time value to 1.
        Assert.Equal(1, GameModule.Instance.GetFirstTime());
    }

    [Fact]
    public void RefusedJoinKeepsTheStartScreenAndEmptyNameIsNotStored()
    {
        // The join is refused, so the start screen stays and the game UI never appears. An empty
        // name leaves a generated name of U plus six digits in Game.PlayerName but stores nothing.
        StartServer(1, 0);
        Build();
        Click(START_UI, "StartGameButtonClickListener");
        Run(1);

        Assert.True(Active(START_UI));
        Assert.False(Active(IN_GAME_UI));
        Assert.Matches("^U[0-9]{6}$", Game.PlayerName);
        Assert.Equal("", LocalStorage.Instance().GetPlayerName());
    }

    [Fact]
    public void WorldShowsEntitiesAfterTwoTicksAndRemovesThemWhenGone()
    {
        Start();
        Join("Spinner");
        // The world has 30 orbs and one whirlpool.
        Until(() => Roots("Orb(Clone)").Count == 30 && Roots("WhirlPool(Clone)").Count == 1);
        EngineLoop.RunFrame();
        foreach (NetworkModel view in new[] { Roots("Orb(Clone)")[0], Roots("WhirlPool(Clone)")[0] }.Select(o => o.GetComponent<NetworkModel>()))
        {
            // View positions must match the entity's server position mapped through GetClientX and
            // GetClientY, to three decimal places.
            Assert.Equal(Next.Game.Game.GetClientX(view.GetEntity().postion.x), view.transform.position.x, 3);
            Assert.Equal(Next.Game.Game.GetClientY(view.GetEntity().postion.y), view.transform.position.y, 3);
        }
        GameObject player = PlayerView();
        Assert.Equal("PlayerPref(Clone)", player.name);
        Assert.Equal("Spinner", player.transform.Find("Name").GetComponent<TextMeshPro>().text);
        Assert.Equal(Game.followObject.GetFromTick().dots.ToString(), player.transform.Find("Score").GetComponent<TextMesh>().text);
        Assert.Equal("skin_1", player.transform.Find("Player").GetComponent<SpriteRenderer>().sprite.name);
        // The spawn protection marker shows at join and goes away within 5 s.
        Assert.True(player.transform.Find("OutProtect").gameObject.activeSelf);
        Until(() => !player.transform.Find("OutProtect").gameObject.activeSelf, 5);

        ClientWebSocket other = JoinOther("Other");
        Until(() => Roots("PlayerPref(Clone)").Count == 2);
        NetworkModel otherView = Roots("PlayerPref(Clone)").Select(o => o.GetComponent<NetworkModel>()).First(m => m.uid != Game.followObject.uid);
        // The other player's view exists after its first tick but has no from-tick yet, so its
        // position is checked only after a second tick.
        Assert.Null(otherView.GetEntity().GetFromTick());
        Until(() => otherView.GetEntity().GetFromTick() != null);
        Assert.Equal(Next.Game.Game.GetClientX(otherView.GetEntity().postion.x), otherView.transform.position.x, 3);

        // Dropping the socket removes the player, but its view is only deactivated, so Roots stops
        // counting it while the object is kept.
        other.Abort();
        Until(() => Roots("PlayerPref(Clone)").Count == 1);
        Assert.False(otherView.gameObject.activeSelf);

        // A new join by another client brings that same view object back to active.
        other = JoinOther("Again");
        Until(() => otherView.gameObject.activeSelf, 2);
        other.Abort();
    }

    [Fact]
    public void JoystickAndBoostMoveThePlayer()
    {
        Start();
        Join("Spinner");
        float x = PlayerView().transform.position.x;
        Run(0.5);
        // With no input, the player stays put for 0.5 s.
        Assert.Equal(x, PlayerView().transform.position.x);

        Click(IN_GAME_UI + "/Joystick", "OnJoystickMove", new Vector2(1, 0));
        // The joystick sets a step of 10 server units per tick, boost raises it to 20, and
        // releasing boost brings it back to 10.
        Until(() => Mathf.Abs(Step() - 10) < 0.1f);
        Until(() => PlayerView().transform.position.x > x);
        // Yaw is in degrees: pushing right gives about 0 and pushing down (0, -1) gives about 270.
        Assert.InRange(Game.followObject.yaw, 0f, 1f);

        Click(IN_GAME_UI + "/Joystick", "OnBoostDown");
        Until(() => Mathf.Abs(Step() - 20) < 0.1f);
        Click(IN_GAME_UI + "/Joystick", "OnBoostUp");
        Until(() => Mathf.Abs(Step() - 10) < 0.1f);
        Click(IN_GAME_UI + "/Joystick", "OnJoystickMove", new Vector2(0, -1));
        Until(() => Mathf.Abs(Game.followObject.yaw - 270f) < 1f);
    }

    /// <summary>
    /// How far the player went between the last two ticks, in server units.
    /// </summary>
    private static float Step()
    {
        Next.Packets.Position from = Game.followObject.GetFromTick().position;
        Next.Packets.Position to = PlayerTick().position;
        // Worked example: from (0, 0) to (6, 8) gives a step of 10.
        return (new Vector2((float)to.x, (float)to.y) - new Vector2((float)from.x, (float)from.y)).magnitude;
    }

    [Fact]
    public void LeaderboardListsRowsColoursOwnRowAndMinimapShowsFiveMarkers()
    {
        Start();
        Join("Spinner");
        // Six extra clients plus the local player make the seven leaderboard rows waited for
        // below.
        var others = Enumerable.Range(1, 6).Select(i => JoinOther("Other" + i)).ToList();
        Transform content = Find(IN_GAME_UI + "/RankingList").transform.Find("Content");
        // The row container starts hidden, and each click of the list button toggles it.
        Assert.False(content.gameObject.activeSelf);
        Until(() => content.childCount == 7);

        RankingListItem own = Enumerable.Range(0, 7).Select(i => content.GetChild(i).GetComponent<RankingListItem>())
            .First(row => row.transform.Find("Name").GetComponent<Text>().text == "Spinner");
        Text rank = own.transform.Find("Ranking").GetComponent<Text>();
        // The player's own row has its rank in myColor and other rows use otherColor; the row
        // compared is row 1 when the player's own row is first, otherwise row 0.
        Assert.Equal(own.myColor, rank.color);
        Assert.Equal("0", own.transform.Find("Dots").GetComponent<Text>().text);
        // The player's best rank follows the rank shown on its own row.
        Assert.Equal(uint.Parse(rank.text), GameModule.Instance.BestRank);
        Assert.Equal("1", content.GetChild(0).Find("Ranking").GetComponent<Text>().text);
        Assert.Equal(own.otherColor, content.GetChild(own.transform == content.GetChild(0) ? 1 : 0).Find("Ranking").GetComponent<Text>().color);

        Click(IN_GAME_UI + "/RankingList", "OnRankingListBtnClicked");
        Assert.True(content.gameObject.activeSelf);
        Click(IN_GAME_UI + "/RankingList", "OnRankingListBtnClicked");
        Assert.False(content.gameObject.activeSelf);

        Transform miniMap = Find(IN_GAME_UI + "/MiniMap").transform;
        Assert.Equal(6, miniMap.childCount);
        // The minimap has six children, and only children 1 to 5 are checked to be active.
        Assert.Equal(5, Enumerable.Range(1, 5).Count(i => miniMap.GetChild(i).gameObject.activeSelf));
        others.ForEach(o => o.Abort());
    }

    [Fact]
    public void LeaveGameEndsTheLifeOnTheServer()
    {
        Start();
        Join("Spinner");
        Click(CAMERA, "LeaveGame");
        // Leaving is confirmed by the server marking the player dead in a tick, which swaps the
        // game UI for the respawn screen.
        Until(() => PlayerTick().dead == 1);
        Assert.True(Active(RESPAWN_UI));
        Assert.False(Active(IN_GAME_UI));
    }

    [Fact]
    public void DeathShowsRewardsOfTheAccountSessionAndUpdatesTheUser()
    {
        Start();
        Login();
        Join("Spinner");
        EatADot();
        // The test waits for rank 1 after eating so that the reward screen shows that rank.
        Until(() => GameModule.Instance.BestRank == 1);
        Click(CAMERA, "LeaveGame");
        Until(() => Text(RESPAWN_UI + "/Experience") != "0");

        // Rewards follow the dots eaten: experience is dots × 10 and coins equal dots, so one dot
        // shows "10" and "1", with levels staying 0.
        Assert.Equal((PlayerTick().dots.Value * 10).ToString(), Text(RESPAWN_UI + "/Experience"));
        Assert.Equal(PlayerTick().dots.Value.ToString(), Text(RESPAWN_UI + "/Coins"));
        Assert.Equal("0", Text(RESPAWN_UI + "/Levels"));
        Assert.Equal("1", Text(RESPAWN_UI + "/Rank"));
        Assert.Equal((int)PlayerTick().dots.Value * 10, UserModule.Instance.ProgressExperence);
        // An account-session reply with an empty response clears the stored session.
        Find(CAMERA).GetComponent<GameBehaviour>().OnAccountSession(new Next.Packets.RpcRespond { response = new Dictionary<string, object>() });
        Assert.Null(GameModule.Instance.AccountSession);

        GameObject view = PlayerView();
        // The dead player's view hides within 4 s.
        Until(() => !view.activeSelf, 4);
    }

    /// <summary>
    /// Steers toward the nearest dot until the player has eaten one.
    /// </summary>
    private static void EatADot()
    {
        // Each polling round steers with a unit vector toward the closest orb, using the Until
        // limit of 30.
        Until(() =>
        {
            Vector2 me = Game.followObject.postion;
            Vector2 dot = Roots("Orb(Clone)").Select(o => o.GetComponent<NetworkModel>().GetEntity().postion)
                .OrderBy(p => (p - me).magnitude).First();
            Vector2 way = dot - me;
            Find(IN_GAME_UI + "/Joystick").SendMessage("OnJoystickMove", way / way.magnitude);
            return PlayerTick().dots > 0;
        }, 30);
    }

    [Fact]
    public void RespawnReturnsToTheGameOnceATickShowsThePlayerAlive()
    {
        Start();
        Join("Spinner");
        Click(CAMERA, "LeaveGame");
        Until(() => Active(RESPAWN_UI));
        GameObject view = PlayerView();
        Until(() => !view.activeSelf, 4);

        Click(CAMERA, "Respawn");
        Until(() => Active(IN_GAME_UI));
        // Respawn shows the game again only once a tick has the player alive, and the sprite is
        // then fully opaque.
        Assert.Equal(0u, PlayerTick().dead);
        Assert.False(Active(RESPAWN_UI));
        Assert.True(view.activeSelf);
        Assert.Equal(1f, view.transform.Find("Player").GetComponent<SpriteRenderer>().color.a);
    }

    [Fact]
    public void CancelRespawnTearsTheGameDownAndANewStartBuildsANewGame()
    {
        Start();
        Join("Spinner");
        Click(CAMERA, "LeaveGame");
        Until(() => Active(RESPAWN_UI));
        Next.Game.Game first = Game;
        GameObject view = PlayerView();

        // Cancelling respawn sets the behaviour's game to null and destroys the player view; the
        // next join builds a different Game instance.
        Click(CAMERA, "CancelRespawn");
        Run(0.2);
        Assert.True(Active(START_UI));
        Assert.False(Active(RESPAWN_UI));
        Assert.Null(Find(CAMERA).GetComponent<GameBehaviour>().game);
        Assert.True(view == null);

        Join("Spinner");
        Assert.NotSame(first, Game);
        Assert.True(Active(IN_GAME_UI));
    }

    [Fact]
    public void LoggedInPlayerSendsLoginAndSetTextureAndShowsThatSkin()
    {
        Start();
        Login();
        // The equipped item id is sent as the texture id, so item 7 comes back in the tick and
        // shows sprite skin_7.
        UserModule.Instance.GetUserInfo().currentItemId = 7;
        Join("Spinner");
        Until(() => PlayerTick().textureId == 7);
        Run(0.2);
        Assert.Equal("skin_7", PlayerView().transform.Find("Player").GetComponent<SpriteRenderer>().sprite.name);

        Click(CAMERA, "LeaveGame");
        // Leaving while logged in fills the account session, whose status is "ok".
        Until(() => GameModule.Instance.AccountSession != null);
        Assert.Equal("ok", GameModule.Instance.AccountSession.status);
    }

    [Fact]
    public void LostConnectionReconnectsInTheWorldButNotAfterLeaving()
    {
        Start();
        Join("Spinner");
        var network = (Next.Network.BinNetworkAdapter)Game.network;
        // The test waits until the adapter's non-public pingCompletion field, read by reflection,
        // is set.
        Until(() => typeof(Next.Network.BinNetworkAdapter).GetField("pingCompletion", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(network) != null);
        Run(1);
        Next.Network.Replication replicator = Game.world.GetReplicator();
        double serverTime = replicator.GetServerTime();

        StopServer();
        Run(0.5);
        StartServer();
        // A lower server time after the restart, together with a fresh from-tick, shows that the
        // client reconnected to the new server while still in the world.
        Until(() => replicator.GetServerTime() < serverTime && Game.followObject.GetFromTick() != null, 8);
        Assert.True(Active(IN_GAME_UI));

        Click(CAMERA, "LeaveGame");
        Until(() => Active(RESPAWN_UI));
        Click(CAMERA, "CancelRespawn");
        Run(0.2);
        // After cancelling, the server time stays the same through a restart and 2.5 s, so no
        // reconnect happens from the start screen.
        serverTime = replicator.GetServerTime();
        StopServer();
        StartServer();
        Run(2.5);
        Assert.Equal(serverTime, replicator.GetServerTime());
        Assert.True(Active(START_UI));
    }
}

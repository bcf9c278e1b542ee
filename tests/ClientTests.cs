/*
 * Builds a game through TestNetwork.NewGame, whose packets come from the test rather than a
 * server. It then feeds the game enter-world, RPC and entity-update packets and runs 50 ms frames.
 * Everything goes in through network.Receive and comes out in network.sent. The tests check
 * handler registration, the entity world, the replicator's clock and the input packets the game
 * sends.
 */
using System.Collections.Generic;
using System.Linq;
using Next.Packets;
using Next.UI;
using UnityEngine;
using Xunit;
using Game = Next.Game.Game;

/// <summary>
/// The client's rules: handler registration, the world, the replicator's clock and the input
/// packets, on a game whose network is the test's.
/// </summary>
public class ClientTests : Harness
{
    /// <summary>
    /// The default tick rate of 20 means 50 ms per tick, so tick 100 is 5000 ms of server time. The
    /// uid is the player the game follows.
    /// </summary>
    private static void EnterWorld(TestNetwork network, uint uid = 5, uint tickRate = 20)
    {
        network.Receive(Next.Network.e_PacketId.PACKET_ENTER_WORLD, new EnterWorldRespond { allowed = 1, uid = uid, tickRate = tickRate, x2 = 5000, y2 = 5000 });
    }

    /// <summary>
    /// Entities are keyed by uid, so passing two entities with the same uid would make ToDictionary
    /// throw.
    /// </summary>
    private static EntityUpdate Update(uint tick, params Entity[] entities)
    {
        return new EntityUpdate { tick = tick, entities = entities.ToDictionary(e => e.uid.Value) };
    }

    /// <summary>
    /// Only x varies; y stays 0, so a move shows up in position.x alone.
    /// </summary>
    private static Entity Spinner(uint uid, double x, int yaw = 0)
    {
        return new Entity { uid = uid, model = "GamePlayer", entityClass = "Player", position = new Position { x = x, y = 0 }, yaw = yaw };
    }

    [Fact]
    public void RpcAndEnterWorldHandlersAreCalledPerRegistrationUntilRemoved()
    {
        TestNetwork network = TestNetwork.NewGame();
        int dead = 0;
        int entered = 0;
        Callback<RpcRespond> onDead = data => dead++;
        Callback<EnterWorldRespond> onEnter = data => entered++;
        Game.currentGame.AddRpcHandler("Dead", onDead);
        Game.currentGame.AddEnterWorldHandler(onEnter);
        // A Leaderboard RPC reaches no Dead handler, so one Dead RPC and one enter-world packet
        // leave both counts at 1.
        network.Receive(Next.Network.e_PacketId.PACKET_RPC, new RpcRespond { name = "Leaderboard" });
        network.Receive(Next.Network.e_PacketId.PACKET_RPC, new RpcRespond { name = "Dead" });
        EnterWorld(network);
        Assert.Equal(new[] { 1, 1 }, new[] { dead, entered });

        // With onDead registered a second time, a single Dead RPC raises the count from 1 to 5.
        Game.currentGame.AddRpcHandler("Dead", onDead);
        network.Receive(Next.Network.e_PacketId.PACKET_RPC, new RpcRespond { name = "Dead" });
        Assert.Equal(5, dead);

        // After one removal of each handler, neither fires again.
        Game.currentGame.RemoveRpcHandler("Dead", onDead);
        Game.currentGame.RemoveEnterWorldHandler(onEnter);
        network.Receive(Next.Network.e_PacketId.PACKET_RPC, new RpcRespond { name = "Dead" });
        EnterWorld(network);
        Assert.Equal(new[] { 5, 1 }, new[] { dead, entered });

        Callback<EnterWorldRespond> once = null;
        // A handler may remove itself while it runs: it fires on the first of the two enter-world
        // packets only, taking entered from 1 to 2.
        once = data => { entered++; Game.currentGame.RemoveEnterWorldHandler(once); };
        Game.currentGame.AddEnterWorldHandler(once);
        EnterWorld(network);
        EnterWorld(network);
        Assert.Equal(2, entered);

        // A handler added to a Game before its network is set does not fire when a packet later
        // arrives on that network.
        var early = new Game();
        early.AddRpcHandler("Dead", onDead);
        early.network = network;
        network.Receive(Next.Network.e_PacketId.PACKET_RPC, new RpcRespond { name = "Dead" });
        Assert.Equal(5, dead);
    }

    [Fact]
    public void WorldAddsUpdatesInterpolatesAndRemovesEntities()
    {
        var loader = new TestModelLoader();
        TestNetwork network = TestNetwork.NewGame(loader);
        EnterWorld(network);
        // Uid 5 matches the enter-world uid, so it becomes the followed object. After a single
        // update it has no from-tick to interpolate from.
        network.Receive(Next.Network.e_PacketId.PACKET_ENTITY_UPDATE, Update(100, Spinner(5, 1000), Spinner(6, 2000)));
        TestNetwork.Advance(3);
        Next.EntityPkg.NetworkEntity me = Game.currentGame.followObject;
        Assert.Equal(5u, me.uid);
        Assert.Equal(5u, me.GetModel().uid);
        Assert.Null(me.GetFromTick());

        // The bare uid 6 entity keeps 6 alive in this update. Two frames in, x lies strictly
        // between 1000 and 1100. Yaw turning from 0 to 350 takes the short way below 0, so it
        // reads above 350 or below 0.01 and never lands mid-range.
        network.Receive(Next.Network.e_PacketId.PACKET_ENTITY_UPDATE, Update(101, Spinner(5, 1100, 350), new Entity { uid = 6 }));
        TestNetwork.Advance(2);
        Assert.InRange(me.postion.x, 1001f, 1099f);
        Assert.True(me.yaw > 350f || me.yaw < 0.01f);
        Assert.Equal("GamePlayer", me.GetTargetTick().model);

        // Tick 102 leaves uid 6 out, and that removes its model through the loader.
        network.Receive(Next.Network.e_PacketId.PACKET_ENTITY_UPDATE, Update(102, Spinner(5, 1200)));
        TestNetwork.Advance(2);
        Assert.Equal(new uint[] { 6 }, loader.removed.Select(m => m.uid));
        Assert.Equal(1200.0, me.GetTargetTick().position.x);
    }

    [Fact]
    public void ReplicatorRunsBehindTheServerAndJumpsAfterTenUpdatesOffTheClock()
    {
        TestNetwork network = TestNetwork.NewGame();
        EnterWorld(network);
        Next.Network.Replication replicator = Game.currentGame.world.GetReplicator();
        // Tick 100 at 50 ms gives 5000 ms of server time. The client clock runs 90 ms behind at
        // 4910, and the two frames move it to 4960.
        replicator.OnEntityUpdate(Update(100));
        Assert.Equal(5000.0, replicator.GetServerTime());
        Assert.Equal(4910.0, replicator.GetClientTime());
        TestNetwork.Advance(2);
        Assert.Equal(4960.0, replicator.GetClientTime(), 3);

        // First come nine updates far off the clock, then tick 101, which fits the clock, then
        // nine more. The in-range update restarts the count, so the clock holds at 4960.
        for (uint i = 0; i < 9; i++)
        {
            replicator.OnEntityUpdate(Update(200 + i));
        }
        replicator.OnEntityUpdate(Update(101));
        for (uint i = 0; i < 9; i++)
        {
            replicator.OnEntityUpdate(Update(300 + i));
        }
        Assert.Equal(4960.0, replicator.GetClientTime(), 3);
        // The tenth off-clock update in a row makes the client clock jump to 309 × 50 − 90 =
        // 15360.
        replicator.OnEntityUpdate(Update(309));
        Assert.Equal(309 * 50 - 90.0, replicator.GetClientTime());

        // At tick rate 30 a tick lasts 1000/30 ms, so tick 300 gives 10000.
        EnterWorld(network, 5, 30);
        replicator.OnEntityUpdate(Update(300));
        Assert.Equal(10000.0, replicator.GetServerTime(), 3);
    }

    [Fact]
    public void JoystickGivesYawDistanceAndWorldPointAndEachPacketOnlyItsOwnFields()
    {
        // Unity's Camera.main looks up this tag; the camera is made before the game is built.
        GameObject camera = new GameObject("Main Camera", typeof(Camera));
        camera.tag = "MainCamera";
        TestNetwork network = TestNetwork.NewGame();
        EnterWorld(network);
        Next.Input.InputManager input = Game.currentGame.inputManager;
        // Distance is the stick's magnitude × 300. (0,1) gives yaw 90 and distance 300. (−1,−1)
        // gives 225 and 424, which is 300 × √2. The pressed (0.4,0) gives 120 with yaw in
        // mouseMovedWhileDown. (1,−0.001) lies just under 360 and is sent as 0.
        input.OnJotstickMove(0, 1, false);
        input.OnJotstickMove(-1, -1, false);
        input.OnJotstickMove(0.4f, 0, true);
        input.OnJotstickMove(1, -0.001f, false);
        input.OnBeginBoost();
        input.OnEndBoost();
        Game.currentGame.inputPacketScheduler.ScheculeRespawn(1);
        TestNetwork.Advance(2);

        // The seven packets are four moves, boost start, boost end and the respawn. Fields a
        // packet does not own stay null, and the per-packet copies in TestNetwork keep them that
        // way.
        List<InputRequest> sent = network.sent.Cast<InputRequest>().ToList();
        Assert.Equal(7, sent.Count);
        Assert.Equal(new uint?[] { 90, 2500, 10000, 300 }, new[] { sent[0].mouseMoved, sent[0].worldX, sent[0].worldY, sent[0].distance });
        Assert.Equal(new uint?[] { 225, 424 }, new[] { sent[1].mouseMoved, sent[1].distance });
        Assert.Equal(new uint?[] { 0, 120, null }, new[] { sent[2].mouseMovedWhileDown, sent[2].distance, sent[2].mouseMoved });
        Assert.Equal(0u, sent[3].mouseMoved);
        Assert.Equal(new uint?[] { 0, null }, new[] { sent[4].mouseDown, sent[4].mouseMoved });
        Assert.Equal(new uint?[] { 1, null }, new[] { sent[5].mouseUp, sent[5].mouseDown });
        Assert.Equal(new uint?[] { 1, null, null }, new[] { sent[6].respawn, sent[6].mouseUp, sent[6].worldX });
    }
}

/*
 * Checks module rules without a game running. It covers leaderboard and account-session decoding
 * from RPC dictionaries, the start screen's name length rule and best-rank keeping. It also checks
 * how matchmaking and backend calls answer when no server runs, when a path is wrong or when a
 * request is refused. Only the name test builds the scene, and the failing-call test starts the
 * server partway through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AssemblyCSharp;
using AssemblyCSharp.Api;
using Next.Network;
using UnityEngine;
using Xunit;

/// <summary>
/// Rules of the modules the game rests on: RPC decoding, name bytes, best rank, and the answers of
/// the backend and matchmaking calls when they fail.
/// </summary>
public class ModuleTests : Harness
{
    [Fact]
    public void LeaderboardDecodingSkipsBadEntriesAndSessionNeedsItsJson()
    {
        // Rows missing kills or holding a string rank are dropped, and a row without teamId reads
        // as team 0. So only good and team survive, in input order.
        var good = new Dictionary<string, object> { { "uid", 1u }, { "name", "A" }, { "rank", 0u }, { "dots", 2u }, { "kills", 0u }, { "positionX", 1.5f }, { "positionY", 2f } };
        var team = new Dictionary<string, object>(good) { { "teamId", 3u } };
        var missing = new Dictionary<string, object>(good);
        missing.Remove("kills");
        var bad = new Dictionary<string, object>(good) { ["rank"] = "first" };
        List<LeaderboardRpc> rows = RpcDecoder.DecodeLeaderboard(new[] { good, missing, bad, team });
        Assert.Equal(new uint[] { 0, 3 }, rows.Select(r => r.teamId));
        Assert.Equal(1.5f, rows[0].x);
        Assert.Empty(RpcDecoder.DecodeLeaderboard(null));

        // A session needs a json entry; with null, or without that entry, the result is null.
        Assert.Null(RpcDecoder.DecodeAccountSession(null));
        Assert.Null(RpcDecoder.DecodeAccountSession(new Dictionary<string, object> { { "token", "x" } }));
        AccountSession session = RpcDecoder.DecodeAccountSession(new Dictionary<string, object> {
            { "json", "{\"status\":\"ok\",\"user\":{\"name\":\"qq_1\",\"level\":2},\"session\":{\"experienceGained\":30}}" } });
        Assert.Equal(new object[] { "ok", "qq_1", 2, 30 }, new object[] { session.status, session.user.name, session.user.level, session.session.experienceGained });
    }

    [Fact]
    public void NamesOfThirtyCountedBytesAreCutToNineCharacters()
    {
        Build();
        StartUI startUI = Find(START_UI).GetComponent<StartUI>();
        // Counted bytes are 3 for abc, 3 per CJK character, 1 for é and 0 for €.
        Assert.Equal(new[] { 3, 6, 1, 0 }, new[] { "abc", "一二", "é", "€" }.Select(startUI.CalculateBytes));

        // Names reaching 30 counted bytes keep their first nine characters. 29 a's stay whole and
        // 30 a's become 9, while the nine CJK characters plus € count 27 and stay whole.
        foreach (var name in new[] { new string('a', 29), new string('a', 30), "一二三四五六七八九€" })
        {
            startUI.nameInput.text = name;
            startUI.StartGameButtonClickListener();
            string stored = LocalStorage.Instance().GetPlayerName();
            Assert.Equal(startUI.CalculateBytes(name) >= 30 ? name.Substring(0, 9) : name, stored);
        }
    }

    [Fact]
    public void BestRankKeepsTheBestUntilCleared()
    {
        GameModule module = GameModule.Instance;
        // 0 means no rank yet, and lower is better. So 3, 5, 2, 4 leaves 2, and after ClearRank
        // the next rank, 5, is taken as it is.
        Assert.Equal(0u, module.BestRank);
        foreach (uint rank in new uint[] { 3, 5, 2, 4 })
        {
            module.UpdateBestRank(rank);
        }
        Assert.Equal(2u, module.BestRank);
        module.ClearRank();
        module.UpdateBestRank(5);
        Assert.Equal(5u, module.BestRank);
    }

    [Fact]
    public void MatchmakingAndBackendAnswerNullOrAnErrorWhenTheyFail()
    {
        // With no server running, FindServer answers null and GetItems answers an exception.
        EngineLoop.Attach();
        var answers = new List<object>();
        M28n.BASE_URL = "http://127.0.0.1";
        M28n.FindServer("game", servers => answers.Add(servers ?? (object)"null"));
        Apis.GetItems((err, items) => answers.Add(err));
        Until(() => answers.Count == 2);
        Assert.Contains("null", answers);
        Assert.Contains(answers, a => a is Exception);

        StartServer();
        answers.Clear();
        // With the server up but a wrong base path, the region lookup answers null. An unknown
        // user gets a 404 message, and a login with an empty token gets a 400 one.
        M28n.BASE_URL = "http://127.0.0.1/none";
        M28n.FindServerPreference("game", regions => answers.Add(regions ?? (object)"null"));
        Apis.GetUser("unknown", (err, user) => answers.Add(err.Message));
        Apis.Login("qq", "", (err, user) => answers.Add(err.Message));
        Until(() => answers.Count == 3);
        Assert.Contains("null", answers);
        Assert.Contains(answers, a => a.ToString().StartsWith("404"));
        Assert.Contains(answers, a => a.ToString().StartsWith("400"));

        answers.Clear();
        M28n.BASE_URL = "http://127.0.0.1";
        // The lookup starts against the right URL, but the base is changed right after. After 5.5
        // s of frames, null is the only answer.
        M28n.FindServerPreference("game", regions => answers.Add(regions ?? (object)"null"));
        M28n.BASE_URL = "http://127.0.0.1/none";
        Run(5.5);
        Assert.Equal(new object[] { "null" }, answers);
    }
}

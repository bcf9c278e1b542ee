/*
 * Exercises the start screen and its helpers without a game server. Most tests first seed stored
 * settings, then build the scene, then call handlers on START_UI, CAMERA or spawned panels and
 * check which objects are active, which sprites are shown and which values are stored. The last
 * three tests skip the scene and drive OrbManager, SpriteOutline and LocalStorage directly.
 * Handlers are named as strings, so renaming one is not caught by the compiler.
 */
using System.Collections.Generic;
using AssemblyCSharp;
using Audio;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// What a player does on the start screen, without the game server.
/// </summary>
public class StartScreenTests : Harness
{
    [Fact]
    public void StartScreenShowsStoredNameLoginButtonsAndStoredMusicSetting()
    {
        // Storage and the music setting are seeded before Build so the screen reads them while it
        // is built.
        LocalStorage.Instance().SetPlayerName("Tester");
        // A stored music value of 1 means music off and 0 means on, as the toggle test shows.
        GameModule.Instance.RestoreBGMusic(1);
        Build();

        Assert.Equal("Tester", Find(START_UI + "/NameInput").GetComponent<InputField>().text);
        Assert.True(Active(START_UI + "/LoginUI"));
        Assert.False(AudioManager.Instance.BackgroundMusicEnable);
        // With music off, the AudioManager object itself is inactive as well as its enable flag
        // being false.
        Assert.False(Active("AudioManager"));
        Assert.Equal("bgmusic_close", Find(START_UI + "/MusicButton").GetComponent<Image>().sprite.name);
    }

    [Fact]
    public void MusicButtonFlipsMusicSpriteAndStoredSetting()
    {
        Build();
        AudioSource music = Find("AudioManager").GetComponent<AudioSource>();
        Image button = Find(START_UI + "/MusicButton").GetComponent<Image>();
        Assert.True(music.isPlaying);
        Assert.Equal("bgm", music.clip.name);

        // Each click flips three things together: whether the AudioSource plays, the button sprite
        // and the stored value (on to off stores 1, off to on stores 0).
        Click(START_UI, "OnSoundBtn");
        Assert.False(music.isPlaying);
        Assert.Equal("bgmusic_close", button.sprite.name);
        Assert.Equal(1, GameModule.Instance.GetBGMusic());

        Click(START_UI, "OnSoundBtn");
        Assert.True(music.isPlaying && AudioManager.Instance.BackgroundMusicEnable);
        Assert.Equal("bgmusic_normal", button.sprite.name);
        Assert.Equal(0, GameModule.Instance.GetBGMusic());
    }

    [Fact]
    public void TipsPanelShowsAndHidesThroughItsAnimation()
    {
        Build();
        // Opening the panel hides the button that opened it, and the button comes back only once
        // the panel is gone.
        Click(START_UI, "ShowTipsPanel");
        Assert.True(Active("Canvas/TipsPanel(Clone)"));
        Assert.False(Active(START_UI + "/TipsButton"));

        // Hiding plays an animation first: the panel is still active 0.5 s later and is
        // deactivated within 2 s after that.
        Click("Canvas/TipsPanel(Clone)", "HideTipsPanel");
        Run(0.5);
        Assert.True(Active("Canvas/TipsPanel(Clone)"));
        Until(() => !Active("Canvas/TipsPanel(Clone)"), 2);
        Assert.True(Active(START_UI + "/TipsButton"));
    }

    [Fact]
    public void NoticePageOpensAtTheCanvasMarginsAndCloses()
    {
        Build();
        Click(START_UI, "ShowNoticeUI");
        // The notice panel is a fresh clone, and its WebView is placed 160 in from the left and
        // right and 90 from the top and bottom.
        WebViewObject web = Find("Canvas/NoticeUI(Clone)/WebView").GetComponent<WebViewObject>();
        Assert.Equal("http://notice.example/notice.php", web.url);
        Assert.True(web.visible);
        Assert.Equal(new[] { 160, 90, 160, 90 }, new[] { web.left, web.top, web.right, web.bottom });

        Click(CAMERA, "HideNoticeUI");
        // Unity destroys objects at the end of a frame, so one frame must run before the panel is
        // gone; the destroyed component then compares equal to null.
        EngineLoop.RunFrame();
        Assert.False(Active("Canvas/NoticeUI(Clone)"));
        Assert.True(web == null);
    }

    [Fact]
    public void VideoButtonsAndRecommendAndGetSkinPanelsShowAndHide()
    {
        Build();
        // Each pair holds a handler suffix and the path it controls, so "Show" + pair[0] and
        // "Hide" + pair[0] name the CAMERA handlers; every target must start hidden.
        foreach (var pair in new[] {
            new[] { "NormalVideoButton", START_UI + "/NormalVideoButton" },
            new[] { "CoinsVideoButton", START_UI + "/AddCoinsVideoAd" },
            new[] { "RecommendPannel", "Canvas/Recommend(Clone)" },
            new[] { "GetSkinPannel", "Canvas/GetSkinUI(Clone)" } })
        {
            Assert.False(Active(pair[1]));
            Click(CAMERA, "Show" + pair[0]);
            Assert.True(Active(pair[1]));
            Click(CAMERA, "Hide" + pair[0]);
            Assert.False(Active(pair[1]));
        }
    }

    [Fact]
    public void MenuBackgroundScattersOrbsAndPlacesTheWhirlpool()
    {
        Build();
        Transform background = Find("Background").transform;
        // The background holds 101 children, one of them the whirlpool; only the first child is
        // checked to lie within ±480 by ±270.
        Assert.Equal(101, background.childCount);
        Vector3 orb = background.GetChild(0).localPosition;
        Assert.InRange(orb.x, -480f, 480f);
        Assert.InRange(orb.y, -270f, 270f);
        Assert.Equal(new Vector3(300f, -150f, 0.2f), Find("Background/WhirlPool(Clone)").transform.localPosition);

        OrbManager manager = new GameObject("Orbs").AddComponent<OrbManager>();
        manager.orb = Resources.Load("PrefabsAssets/Orb") as GameObject;
        // RandomOrb(20) creates 20 root-level clones, each with an x between -50 and 50.
        manager.RandomOrb(20);
        var orbs = new List<GameObject>(EngineLoop.GetRootObjects()).FindAll(o => o.name == "Orb(Clone)");
        Assert.Equal(20, orbs.Count);
        Assert.All(orbs, o => Assert.InRange(o.transform.position.x, -50f, 50f));
    }

    [Fact]
    public void SpriteOutlineWritesItsValuesToThePropertyBlock()
    {
        GameObject sprite = new GameObject("Sprite", typeof(SpriteRenderer));
        SpriteOutline outline = sprite.AddComponent<SpriteOutline>();
        SpriteRenderer renderer = sprite.GetComponent<SpriteRenderer>();
        var block = new MaterialPropertyBlock();
        renderer.GetPropertyBlock(block);
        // A new SpriteOutline writes its defaults at once: outline on, white, size 1/32.
        Assert.Equal(1f, block.GetFloat("_Outline"));
        Assert.Equal(Color.white, block.GetColor("_OutlineColor"));
        Assert.Equal(1 / 32f, block.GetFloat("_OutlineSize"));

        // The size argument is divided by 32 before it is written: 16 gives 0.5 and 8 gives 0.25.
        outline.SetOutline(Color.blue, 16);
        renderer.GetPropertyBlock(block);
        Assert.Equal(Color.blue, block.GetColor("_OutlineColor"));
        Assert.Equal(0.5f, block.GetFloat("_OutlineSize"));
        outline.SetOutline(8);
        renderer.GetPropertyBlock(block);
        Assert.Equal(0.25f, block.GetFloat("_OutlineSize"));
    }

    [Fact]
    public void LocalStorageKeepsPlayerNameAndDiscordFlag()
    {
        LocalStorage storage = LocalStorage.Instance();
        Assert.False(storage.GetDiscordJoined());
        storage.SetDiscordJoined(true);
        storage.SetPlayerName("Spinner");
        // The player name and the joined flag both survive Restart.
        Restart();
        Assert.True(LocalStorage.Instance().GetDiscordJoined());
        Assert.Equal("Spinner", LocalStorage.Instance().GetPlayerName());
        // A string stored under the flag's key reads back as false, so the flag does not count
        // just any non-empty value.
        PlayerPrefs.SetString("discordJoined", "yes");
        Assert.False(LocalStorage.Instance().GetDiscordJoined());
    }
}

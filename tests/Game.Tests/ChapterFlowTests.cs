/*
 * Drives Progression through a chapter's states using the GameTest harness. StartChapter and Play
 * set up a chapter, Click, Frame and Run advance input and time, and each test checks State
 * together with the scene objects in Scenes, PlayerPrefs, the recorded Analytics events,
 * MasterAudio's playing list and MobileAds loads. The tests cover the intro, the first room and
 * play, restarting, pausing, subtitles, the book, winning and advancing chapters, and leaving for
 * the menu.
 */
using System.Linq;
using DALVERO.Core;
using DALVERO.Core.UI;
using DALVERO.SharedCore;
using DarkTonic.MasterAudio;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using Xunit;

public class ChapterFlowTests : GameTest
{
    /// <summary>
    /// Reads key from the data of the latest Analytics event named name; Last throws if no event of
    /// that name was sent.
    /// </summary>
    static object LastEvent(string name, string key)
    {
        return Analytics.events.Last(e => e.Key == name).Value[key];
    }

    [Fact]
    public void ChapterOneShowsItsIntroThenAClickEntersTheFirstRoomAndLeavingItPlays()
    {
        StartChapter(1);

        Assert.Equal(Progression.State.INTRODUCTION, State);
        // Only chapter 1's night sits under Progression.
        Assert.Equal(new[] { "Night 1" }, P.GetComponentsInChildren<Night>().Select(n => n.name));
        Assert.Equal(new[] { "Chapter 1", "The intro of chapter 1.", "Continue" },
            new[] { Scenes.dialog1b.title.text, Scenes.dialog1b.body.text, Scenes.dialog1b.buttonLabels[0].text });
        // Entering the intro has already collected one page.
        Assert.Equal(1, CollectionManager.instance.GetNumCollected("page"));
        // Here the event reports 1 while the stored count is 2; after the retry below, the event
        // reports 2.
        Assert.Equal(1, LastEvent("NightsStarted", "Night_1_StartedCount"));
        Assert.Equal(2, PlayerPrefs.GetInt("Night_1_StartedCount"));
        Assert.Contains(MasterAudio.playing, s => s.group == "intro_1");

        // The click closes the intro dialog and enters FIRST_ROOM. The state stays there until the
        // player's current node becomes the kitchen's safe node, and the next frame then switches
        // to PLAY.
        Click();
        Assert.Equal(Progression.State.FIRST_ROOM, State);
        Assert.False(Scenes.dialog1b.gameObject.activeSelf);
        Frame();
        Assert.Equal(Progression.State.FIRST_ROOM, State);
        PlayerNodeController.instance.currentNode = Scenes.kitchen.safeNode;
        Frame();
        Assert.Equal(Progression.State.PLAY, State);

        // The retry replays the intro, and pressing its button does what the click did, entering
        // FIRST_ROOM again.
        P.RetryButton();
        Run(0.1f);
        Assert.Equal(2, LastEvent("NightsStarted", "Night_1_StartedCount"));
        Scenes.dialog1b.buttons[0].onClick.Invoke();
        Frame();
        Assert.Equal(Progression.State.FIRST_ROOM, State);
    }

    [Theory]
    [InlineData(0, true)]
    [InlineData(2, false)]
    public void TheTutorialAndAChapterWithoutIntroGoStraightToPlay(int chapter, bool hasIntro)
    {
        // Only chapter 2 has its introTextRef cleared; chapter 0 keeps its intro text and still
        // goes straight to PLAY.
        StartChapter(chapter, night => { if (!hasIntro) night.introTextRef = default(ManagedEntryRef); });

        Assert.Equal(Progression.State.PLAY, State);
        // Without an intro, no NightsStarted event is sent and no page is collected, unlike
        // chapter 1.
        Assert.DoesNotContain(Analytics.events, e => e.Key == "NightsStarted");
        Assert.Equal(0, CollectionManager.instance.GetNumCollected("page"));
    }

    [Fact]
    public void StartingOverResetsTheChapter()
    {
        Play(1);
        // Sets up everything a restart must undo: a collected loose page, a pooled page, a dead
        // monster, a moved book, a shown hint, a hiding player and a second page.
        var looseCollectible = Make<Collectible>("Page");
        looseCollectible.collected = true;
        var pooledPrefab = new GameObject("Pooled page", typeof(Collectible));
        // The prefab is registered with Resources under its name before PoolObject.Spawn asks for
        // it.
        Resources.Add("Pooled page", pooledPrefab);
        var pooled = PoolObject.Spawn(new AssetManagerRef { asset = pooledPrefab });
        P.AddLooseCollectible(looseCollectible);
        P.AddLooseCollectible(pooled.gameObject.GetComponent<Collectible>());
        var monster = Make<Monster>("Monster");
        monster.Die();
        MagicBook.instance.transform.localPosition = new Vector3(1, 2, 3);
        HintManager.instance.shownHints.Add("look up");
        Scenes.hall.safeNode.player.hiding = true;
        CollectionManager.instance.CollectOne("page", "page 2");

        P.RetryButton();
        Frame();

        // The retry returns to START. Loose pages are hidden and uncollected, the pooled one is
        // despawned, the monster is revived, the book is back at the origin and the hints are
        // cleared. Hiding ends, the page count falls back to 1, and the player is at the hall's
        // lit safe node.
        Assert.Equal(Progression.State.START, State);
        Assert.False(looseCollectible.gameObject.activeSelf);
        Assert.False(looseCollectible.collected);
        Assert.False(pooled.isValid);
        Assert.True(monster.gameObject.activeSelf);
        Assert.Equal(Vector3.zero, MagicBook.instance.transform.localPosition);
        Assert.Empty(HintManager.instance.shownHints);
        Assert.False(Scenes.hall.safeNode.player.IsHiding());
        Assert.Equal(1, CollectionManager.instance.GetNumCollected("page"));
        Assert.Same(Scenes.hall.safeNode, PlayerNodeController.instance.currentNode);
        Assert.True(Scenes.hall.lit);
    }

    [Fact]
    public void PausingShowsTheMenuHidesTheSubtitleAndStopsTheClockUntilResumed()
    {
        StartChapter(1);
        Click();
        // The subtitle lasts ten seconds, so it is still on when the pause menu opens.
        P.SubtitleText(Text("Hello"), 10);
        Frame();

        GameObject.Find("Options Button").GetComponent<Button>().onClick.Invoke();
        Frame();
        // Pausing shows the menu, hides the subtitle, pauses the audio and makes GetDeltaTime
        // return 0, which stops the game clock.
        Assert.Equal(Progression.State.PAUSE, State);
        Assert.True(Scenes.pauseMenu.gameObject.activeSelf);
        Assert.False(UIChair.IsSubtitleOn());
        Assert.True(MasterAudio.paused);
        Assert.Equal(0, P.GetDeltaTime());

        // The first pause-menu button resumes the state held before the pause, FIRST_ROOM here,
        // and brings back the subtitle and the audio.
        Scenes.pauseMenu.buttons[0].onClick.Invoke();
        Frame();
        Assert.Equal(Progression.State.FIRST_ROOM, State);
        Assert.True(UIChair.IsSubtitleOn());
        Assert.False(MasterAudio.paused);
        Assert.False(Scenes.pauseMenu.gameObject.activeSelf);

        PlayerNodeController.instance.currentNode = Scenes.kitchen.safeNode;
        Frame();
        // An application pause also pauses play, and PauseToggle then resumes to PLAY.
        Engine.Broadcast("OnApplicationPause", true);
        Frame();
        Assert.Equal(Progression.State.PAUSE, State);
        P.PauseToggle();
        Frame();
        Assert.Equal(Progression.State.PLAY, State);

        P.Pause();
        Frame();
        // The second pause-menu button restarts the chapter at START.
        Scenes.pauseMenu.buttons[1].onClick.Invoke();
        Frame();
        Assert.Equal(Progression.State.START, State);
    }

    [Fact]
    public void ChapterFiveCannotBePaused()
    {
        StartChapter(5);
        Click();
        // Chapter 5 has no options button, and Pause leaves the state unchanged.
        Assert.False(GameObject.Find("Options Button"));
        P.Pause();
        Frame();
        Assert.Equal(Progression.State.FIRST_ROOM, State);
    }

    [Fact]
    public void SubtitlesEndAfterTheirTimeAndCompleteTheirActions()
    {
        Play(1);
        P.GetNight().GetComponentInChildren<NightAction>().complete = true;
        var first = Make<NightAction>();
        var second = Make<NightAction>();
        // A new subtitle replaces the current one and completes that one's action at once, so
        // first is complete as soon as second starts.
        P.SubtitleText(Text("First"), 2, first);
        Frame();
        P.SubtitleText(Text("Second"), 2, second);
        Assert.True(first.complete);
        // The two-second second subtitle still shows at 1.5 s and is gone by 2.1 s, which is also
        // when its action completes.
        Run(1.5f);
        Assert.Equal("Second", Scenes.subtitlePanel.GetComponentInChildren<Text>().text);
        Assert.False(second.complete);
        Run(0.6f);
        Assert.False(UIChair.IsSubtitleOn());
        Assert.True(second.complete);

        // The night's own action, at its time on the night's clock.
        P.RetryButton();
        // The 0.1 s lets the retry replay the intro, and the click starts the night. By 1.1 s the
        // action has started and a subtitle is showing.
        Run(0.1f);
        Click();
        Run(1.1f);
        Assert.True(P.GetNight().GetComponentInChildren<NightAction>().started);
        Assert.True(UIChair.IsSubtitleOn());
    }

    [Fact]
    public void TheBookCompletesOnceWhenThePagesMatchAndTheBookShowsWhenCollected()
    {
        // startWithoutBook keeps the book hidden until it is collected.
        Play(2, night => night.startWithoutBook = true);
        Assert.False(MagicBook.instance.gameObject.activeSelf);
        CollectionManager.instance.CollectOne("book", "book");
        Frame();
        Assert.True(MagicBook.instance.gameObject.activeSelf);

        // Four pages complete the book: book_complete plays on the active camera and a subtitle
        // shows.
        for (var i = 0; i < 4; i++)
            CollectionManager.instance.CollectOne("page", "page " + i);
        Frame();
        Assert.Contains(MasterAudio.playing, s => s.group == "book_complete" && s.transform == CameraController.instance.activeCamera);
        Assert.True(UIChair.IsSubtitleOn());

        // Completion needs an exact match. After a fifth page IsAllPagesCollected is false, and
        // book_complete does not play again.
        MasterAudio.StopEverything();
        CollectionManager.instance.CollectOne("page", "page 5");
        Frame();
        Assert.False(P.IsAllPagesCollected());
        Assert.Empty(MasterAudio.playing);
    }

    [Fact]
    public void LooseCollectiblesAreRemovedAndTheUIHides()
    {
        Play(1);
        var page = Make<Collectible>("Page");
        var loo = page.gameObject.AddComponent<LookyLoo>();
        PlayerNodeController.instance.activeNodes.Add(loo);
        P.AddLooseCollectible(page);
        // Removing a loose collectible hides it and drops its LookyLoo from the player's active
        // nodes.
        P.RemoveLooseCollectible(page);
        Assert.False(page.gameObject.activeSelf);
        Assert.Empty(PlayerNodeController.instance.activeNodes);

        // EnableUI hides and then shows the options button.
        P.EnableUI(false);
        Assert.False(GameObject.Find("Options Button"));
        P.EnableUI(true);
        Assert.True(GameObject.Find("Options Button"));
    }

    [Fact]
    public void WinningShowsTheWinScreenAndItsContinueStartsTheNextChapter()
    {
        Play(1);
        P.Win();
        Frame();
        Assert.Equal(Progression.State.VICTORY, State);
        Assert.True(Scenes.winScreen.gameObject.activeSelf);
        // At 9.5 s the win screen still shows its lines and has begun to fade. By 12.7 s it is
        // gone and chapter 2's intro is running.
        Assert.Equal("Chapter 1 complete", ((UIText)Get(Scenes.winScreen, "title")).text);

        Run(9.5f);
        Assert.Equal(Progression.State.VICTORY, State);
        Assert.Equal("You survived the night.", Scenes.winScreen.transform.Find("Line 0").GetComponent<Text>().text);
        Assert.True(Scenes.winScreen.GetComponent<Fader>().Fading);

        Run(3.2f);
        Assert.False(Scenes.winScreen.gameObject.activeSelf);
        Assert.Equal(Progression.State.INTRODUCTION, State);
        Assert.Equal(2, P.GetNightIndex());
        Assert.Equal("Chapter 2", Scenes.dialog1b.title.text);
    }

    [Fact]
    public void CapturingAMonsterWinsOnceTheCaptureIsDone()
    {
        Play(1);
        P.CaptureMonster(Make<Monster>());
        Frame();
        // CAPTURING lasts between 1.5 and 2.1 s before it turns into VICTORY.
        Assert.Equal(Progression.State.CAPTURING, State);
        Run(1.5f);
        Assert.Equal(Progression.State.CAPTURING, State);
        Run(0.6f);
        Assert.Equal(Progression.State.VICTORY, State);
    }

    [Fact]
    public void TheLaterChaptersBloomOutAndEndAfterTwoSeconds()
    {
        Play(4);
        P.Win();
        Frame();
        // Chapter 4 shows no win screen. Bloom rises within a second, and by 2.2 s chapter 5 has
        // begun and is saved as CurrentLevel.
        Assert.False(Scenes.winScreen.gameObject.activeSelf);
        Run(1f);
        Assert.True(CameraController.instance.bloom > 0);
        Run(1.2f);
        Assert.Equal(5, P.GetNightIndex());
        Assert.Equal(5, PlayerPrefs.GetInt("CurrentLevel"));
    }

    [Fact]
    public void AdvancingSavesTheChapterReportsTheFirstCompletionAndAsksForAnInterstitial()
    {
        StartChapter(3);
        LevelLogic.InitializeSystem();
        MobileAds.loads.Clear();

        // Advancing from chapter 3 requests one interstitial on AD_UNIT_ID_1, saves 4 as both
        // current and furthest level, and reports ChapterThreeDeathsTotal with 0 deaths.
        P.AdvanceNight();
        Assert.Equal("ca-app-pub-0000000000000000/AD_UNIT_ID_1", ((InterstitialAd)MobileAds.loads.Single()).adUnitId);
        Assert.Equal(4, PlayerPrefs.GetInt("CurrentLevel"));
        Assert.Equal(4, PlayerPrefs.GetInt("FurthestLevel"));
        Assert.Equal(0, LastEvent("ChapterThreeDeathsTotal", "Deaths"));

        // The next advance, from 4 to 5, requests no further interstitial.
        P.AdvanceNight();
        Assert.Single(MobileAds.loads);

        // Advancing from chapter 2 sets CurrentLevel to 3, but FurthestLevel keeps its highest
        // value, 5. ChapterTwoComplete is not reported because chapter 2 is not a first
        // completion.
        P.night = 2;
        P.AdvanceNight();
        Assert.Equal(3, PlayerPrefs.GetInt("CurrentLevel"));
        Assert.Equal(5, PlayerPrefs.GetInt("FurthestLevel"));
        Assert.DoesNotContain(Analytics.events, e => e.Key == "ChapterTwoComplete");
    }

    [Fact]
    public void PassingTheLastChapterLoadsTheMenuSceneAtChapterZero()
    {
        Play(5);
        LevelLogic.InitializeSystem();
        P.Win();
        // Winning chapter 5 sets both CurrentLevel and the night index back to 0.
        Run(2.2f);
        Assert.Equal(0, PlayerPrefs.GetInt("CurrentLevel"));
        Assert.Equal(0, P.GetNightIndex());
    }

    [Fact]
    public void LeavingTheLevelExitsTheNightDespawnsTheUIAndLoadsTheMenu()
    {
        Play(1);
        var progression = P;
        var night = P.GetNight();
        // BackToMainMenu hides the night and the UI and starts the menu load. After the next frame
        // the old Progression is destroyed, and P refers to a new one, still at night 1.
        P.messageSender("BackToMainMenu");
        Assert.False(night.gameObject.activeSelf);
        Assert.False(GameObject.Find("Options Button"));
        Assert.True(Application.isLoadingLevel);
        Frame();
        Assert.False(progression);
        Assert.Equal(1, P.GetNightIndex());
    }
}

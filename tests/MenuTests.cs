/*
 * The tests drive the title, select, waiting-room and option scenes through the Play harness. Each
 * test constructs Play, optionally with a starting scene, and sends text commands through Do, such
 * as load, click, wait, add, set, call and press. They then check visibility, log lines, the
 * current scene and component state. Stage data is changed directly through SaveManager.instance,
 * followed by a scene reload so the change is picked up. `using var` disposes the harness when
 * each test ends.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    /// <summary>
    /// Stage numbers are 1-based, so Stage(1) reads allStages[0] and Stage(18) reads allStages[17].
    /// </summary>
    static StageData Stage(int number) => SaveManager.instance.allStages[number - 1];

    [Fact]
    public void TitleKeepsOnlyTheSaveAndBgmManagersAndItsMenuOpensEachScene()
    {
        using var play = new Play("OptionScene");
        // Marking BGMPlayer DontDestroyOnLoad lets it survive the TitleScene load. The asserts
        // then show that DevUnlockAll, added before the load, did not survive.
        Object.DontDestroyOnLoad(play.Obj("BGMPlayer"));
        play.Do("add DevUnlockAll", "load TitleScene");
        Assert.False(play.Shown("DevUnlockAll"));
        Assert.True(play.Shown("BGMPlayer"));
        Assert.True(play.Shown("SaveManager"));
        Assert.Contains("Title Initializer: Sequence started.", play.Log);

        // Each menu button is tested from a fresh TitleScene load, because a click leaves the
        // title.
        play.Do("click StageSelectButton");
        Assert.Equal("SelectScene", play.Scene);
        play.Do("load TitleScene", "click FreeStyleButton");
        Assert.Equal("FreeStyle", play.Scene);
        play.Do("load TitleScene", "click OptionButton");
        Assert.Equal("OptionScene", play.Scene);
        play.Do("load TitleScene", "click QuitButton");
        Assert.True(EngineHost.QuitRequested);
    }

    [Fact]
    public void MoviesHideTheMenuWhileTheyPlay()
    {
        using var play = new Play();
        play.Do("click OPButton");
        Assert.False(play.Shown("Menu"));
        Assert.True(play.Shown("VideoScreen"));
        Assert.Contains("[video] VideoScreen: play OP", play.Log);
        // The menu is back after 90 seconds of the OP movie.
        play.Do("wait 90");
        Assert.True(play.Shown("Menu"));
        Assert.False(play.Shown("VideoScreen"));
        play.Do("click EDButton", "wait 60");
        Assert.Contains("[video] VideoScreen: play ED", play.Log);
        Assert.False(play.Shown("Menu"));
        // By then ED has had 60 + 61 = 121 seconds. The count of 2 shows the second OP click
        // started playback again.
        play.Do("wait 61", "click OPButton", "wait 1");
        Assert.Equal(2, play.Count("[video] VideoScreen: play OP"));
        Assert.True(play.Shown("VideoScreen"));
    }

    [Fact]
    public void TheEdLockShowsUntilStage18IsCleared()
    {
        using var play = new Play();
        Assert.True(play.Shown("EDLock"));
        // A high score on stage 17 leaves the lock in place; only a rank on stage 18 removes it,
        // and only after the title is reloaded.
        Stage(17).highScore = 5000;
        play.Do("load TitleScene");
        Assert.True(play.Shown("EDLock"));
        Stage(18).rank = "B";
        play.Do("load TitleScene");
        Assert.False(play.Shown("EDLock"));
        Assert.True(play.Shown("EDButton"));
    }

    [Fact]
    public void CreditsOpenAndCloseByButtonOverlayAndEscape()
    {
        using var play = new Play();
        Assert.False(play.Shown("CreditPanel"));
        play.Do("click CreditButton");
        Assert.True(play.Shown("CreditPanel"));
        // A second click on CreditButton toggles the panel shut.
        play.Do("click CreditButton");
        Assert.False(play.Shown("CreditPanel"));
        play.Do("click CreditButton", "click CreditCloseButton");
        Assert.False(play.Shown("CreditPanel"));
        play.Do("click CreditButton", "click CreditPanel");
        Assert.False(play.Shown("CreditPanel"));
        // The short wait after Escape gives the key press time to take effect before the check.
        play.Do("click CreditButton", "press Escape", "wait 0.05");
        Assert.False(play.Shown("CreditPanel"));
    }

    [Fact]
    public void TheCharacterBlinksAndTheBackgroundSways()
    {
        using var play = new Play();
        // A probability of 1 makes the blink certain, so the blink-sprite check at the end does
        // not depend on chance.
        play.Get<SimpleEyeAnimation>("Character").blinkProbability = 1f;
        var background = play.Obj("Background").transform;
        var position = background.localPosition;
        // After 0.55 s the sprite is on frame 02, and the background has both moved and scaled to
        // at least 1.1. It is back on frame 01 0.5 s later.
        play.Do("wait 0.55");
        Assert.Equal("Chara_Light_02", play.Sprite("Character").name);
        Assert.NotEqual(position.x, background.localPosition.x);
        Assert.True(background.localScale.x >= 1.1f);
        play.Do("wait 0.5");
        Assert.Equal("Chara_Light_01", play.Sprite("Character").name);
        play.Do("wait 1.0");
        Assert.StartsWith("Chara_Blink", play.Sprite("Character").name);
    }

    [Fact]
    public void StageSelectFollowsTheSavedUnlocksAndOpensWaitingRooms()
    {
        using var play = new Play();
        play.Do("click StageSelectButton", "click Stage2Button");
        Assert.Contains("Stage2Button cannot be pressed", play.Log);
        Assert.True(play.Shown("Stage2Lock"));
        Assert.False(play.Shown("Stage1Lock"));
        // Unlocking only in memory has no effect until SelectScene is reloaded.
        Stage(2).isUnlocked = true;
        play.Do("load SelectScene");
        Assert.False(play.Shown("Stage2Lock"));
        play.Do("click Stage2Button");
        Assert.Equal("Stage2WaitingRoom", play.Scene);
        play.Do("click BackToSelectButton", "click BackButton");
        Assert.Equal("TitleScene", play.Scene);
    }

    [Fact]
    public void StageSelectWithoutASaveManagerSaysToStartFromTheTitle()
    {
        // Starting directly in SelectScene leaves no SaveManager. The warning is logged, and the
        // Stage18 button stays interactable rather than locked.
        using var play = new Play("SelectScene");
        Assert.Contains("SaveManagerが見つかりません。タイトルシーンから開始してください。", play.Log);
        Assert.True(play.Get<Button>("Stage18Button").interactable);
    }

    [Fact]
    public void WaitingRoomShowsTheBestAndLinksItsNeighbours()
    {
        using var play = new Play();
        play.Do("click StageSelectButton", "click Stage1Button");
        // An untouched save shows a score of 0 and "-" for rank, and there is no Next button while
        // stage 2 is locked.
        Assert.Equal("Best Score: 0", play.Text("ScoreText"));
        Assert.Equal("Rank: -", play.Text("RankText"));
        Assert.False(play.Shown("NextStageButton"));
        Stage(1).highScore = 1234567;
        Stage(1).rank = "A";
        Stage(2).isUnlocked = true;
        play.Do("load Stage1WaitingRoom");
        // The score uses group separators: 1234567 becomes "1,234,567".
        Assert.Equal("Best Score: 1,234,567", play.Text("ScoreText"));
        Assert.Equal("Rank: A", play.Text("RankText"));
        play.Do("click NextStageButton");
        Assert.Equal("Stage2WaitingRoom", play.Scene);
        play.Do("click BackStageButton");
        Assert.Equal("Stage1WaitingRoom", play.Scene);
        play.Do("click StartButton");
        Assert.Equal("Stage1Scene", play.Scene);
    }

    [Fact]
    public void TheLastStageHasNoNextButtonEvenWithEverythingOpen()
    {
        using var play = new Play();
        play.Do("add DevUnlockAll", "load Stage17WaitingRoom");
        Assert.True(play.Shown("NextStageButton"));
        play.Do("load Stage18WaitingRoom");
        Assert.False(play.Shown("NextStageButton"));
    }

    [Fact]
    public void DevUnlockAllUnlocksInMemoryAndRestores()
    {
        using var play = new Play();
        play.Do("add DevUnlockAll", "click StageSelectButton");
        Assert.True(play.Get<Button>("Stage18Button").interactable);
        // While DevUnlockAll is enabled, stage 5 reads 999999; disabling the component puts back
        // the earlier values.
        Assert.Equal(999999, Stage(5).highScore);
        play.Get<DevUnlockAll>("DevUnlockAll").enabled = false;
        Assert.False(Stage(5).isUnlocked);
        Assert.Equal("", Stage(5).rank);

        play.Get<DevUnlockAll>("DevUnlockAll").enabled = true;
        // Adding an extra StageData while it is enabled means disabling it no longer restores
        // stage 5, which stays unlocked.
        SaveManager.instance.allStages.Add(new StageData());
        play.Get<DevUnlockAll>("DevUnlockAll").enabled = false;
        Assert.True(Stage(5).isUnlocked);

        // Stage 5 is locked again after play.Start(), unlike in the DevBuildUnlocker test below,
        // which shows the in-memory unlock was never saved.
        play.Start();
        Assert.False(Stage(5).isUnlocked);
    }

    [Fact]
    public void DevBuildUnlockerUnlocksAndSaves()
    {
        using var play = new Play();
        play.Do("add DevBuildUnlocker");
        Assert.False(play.Shown("EDLock"));
        play.Start();
        play.Do("click StageSelectButton");
        Assert.True(play.Get<Button>("Stage18Button").interactable);
        Assert.Equal("S", Stage(18).rank);
    }

    [Fact]
    public void OptionsSetMixerVolumesInDecibelsAndPlayTheBgm()
    {
        using var play = new Play("OptionScene");
        play.Do("set BGMSlider 0.5", "set SESlider 0.1", "set VoiceSlider 0.01");
        // The mixer gets 20·log10 of the slider value: 0.5 gives -6.02 dB, 0.1 gives -20 dB and
        // 0.01 gives -40 dB.
        Assert.Contains("[audio] MainMixer: BGMVolume = -6.02 dB", play.Log);
        Assert.Contains("[audio] MainMixer: SEVolume = -20.00 dB", play.Log);
        Assert.Contains("[audio] MainMixer: VoiceVolume = -40.00 dB", play.Log);
        play.Do("call AudioSettings SetBGMVolume 0");
        // A value of 0 has no finite logarithm, and is logged as the -80 dB floor.
        Assert.Contains("[audio] MainMixer: BGMVolume = -80.00 dB", play.Log);

        var options = play.Get<Dropdown>("TrackDropdown").options;
        Assert.Equal("BGM_Encore", options[2].text);
        var source = play.Get<AudioSource>("BGMPlayer");
        play.Do("click PlayButton");
        Assert.Contains("[audio] BGMPlayer: play BGM_Rehearsal", play.Log);
        // Changing the dropdown while music plays switches the track at once.
        play.Do("set TrackDropdown 2");
        Assert.Contains("[audio] BGMPlayer: play BGM_Encore", play.Log);
        // After Stop, changing the selection does not start playback.
        play.Do("click StopButton", "set TrackDropdown 1");
        Assert.False(source.isPlaying);
        Assert.DoesNotContain("play BGM_StageLights", play.Log);
        play.Do("set VolumeSlider 0.3");
        // The volume slider sets AudioSource.volume directly as a linear value, not in decibels.
        Assert.Equal(0.3f, source.volume);

        play.Do("click PlayButton", "call BGMPlayer SelectTrack 5");
        // The count of 1 covers the whole log, so the earlier stopped selection added no play
        // line.
        Assert.Equal(1, play.Count("play BGM_StageLights"));
    }

    [Fact]
    public void ExitReturnsToTheTitleWithTimeRunningOrQuits()
    {
        using var play = new Play("OptionScene");
        // A time scale of 0 stands for a paused game; leaving for the title must set it back to 1.
        Time.timeScale = 0f;
        play.Do("click TitleButton");
        Assert.Equal("TitleScene", play.Scene);
        Assert.Equal(1f, Time.timeScale);
        play.Do("load OptionScene", "click QuitButton");
        Assert.True(EngineHost.QuitRequested);
    }
}

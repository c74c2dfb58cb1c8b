/*
 * Drives the free-style scene through a Play session: each test enters it with a click on
 * FreeStyleButton, then sends text commands (press, click, set, drag, wait) and checks sprites,
 * colours, texts, positions, object counts and log lines. The using declaration disposes the
 * session at the end of each test. The sequencer test calls play.Start() and enters the scene
 * again, then expects the slot saved before that call to load, which is how saving across runs is
 * checked.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class FreeStyleTests
{
    /// <summary>
    /// The colour the active key button or the running PlaySequenceButton is expected to show;
    /// inactive ones are expected to be white.
    /// </summary>
    static readonly Color Highlight = new Color(0f, 0.5f, 1f, 1f);

    static Play FreeStyle()
    {
        var play = new Play();
        play.Do("click FreeStyleButton");
        return play;
    }

    static SequencerSlotUI Slot(Play play, int n) => play.Get<SequencerSlotUI>($"Slot(Clone)#{n}");

    [Fact]
    public void KeysPlayFramesOrVideosAndTheSceneControlsWork()
    {
        using var play = FreeStyle();
        Assert.Equal("FreeStyle", play.Scene);
        play.Do("press Q");
        Assert.Equal("Normal_Q_01", play.Sprite("Screen").name);
        Assert.Contains("[audio] SE: play Normal_Q_SE", play.Log);
        Assert.Equal(Highlight, play.Get<Image>("KeyButton(Clone)#1").color);
        play.Do("wait 0.1");
        Assert.Equal("Normal_Q_02", play.Sprite("Screen").name);
        play.Do("click KeyButton(Clone)#2");
        Assert.Equal(Color.white, play.Get<Image>("KeyButton(Clone)#1").color);
        Assert.Equal(Highlight, play.Get<Image>("KeyButton(Clone)#2").color);
        play.Do("set SpeedBoostToggle on", "wait 0.2");
        Assert.Equal("Normal_W_06", play.Sprite("Screen").name);  // 16 fps would be at frame 4

        // Dropdown value 1 makes the S key start at its second clip, Normal_S_Movie2; after 3 s
        // the log shows Normal_S_Movie1, so playback moves on from the chosen clip to the first
        // one.
        play.Do("set VideoStartDropdown#2 1", "press S");
        Assert.False(play.Shown("Screen"));
        Assert.True(play.Shown("ScreenVideo"));
        Assert.Contains("[video] VideoPlayer: play Normal_S_Movie2", play.Log);
        play.Do("wait 3");
        Assert.Contains("[video] VideoPlayer: play Normal_S_Movie1", play.Log);

        play.Do("click UpButton");
        Assert.Equal("HARD", play.Get<TextMeshProUGUI>("DifficultyText").text);
        Assert.Equal(new Color(1f, 0.9f, 0.3f), play.Get<Image>("Panel").color);
        Assert.Contains("[video] VideoPlayer: play Hard_S_Movie1", play.Log);
        // HARD is expected to rebuild both key columns with 12 buttons each and show the Q key's
        // Hard sprite as the thumbnail.
        Assert.Equal(12, play.Obj("LeftKeys").transform.childCount);
        Assert.Equal(12, play.Obj("RightKeys").transform.childCount);
        Assert.Equal("Hard_Q_01", play.Sprite("Thumbnail").name);
        play.Do("press UpArrow");
        Assert.Equal("VERY HARD", play.Get<TextMeshProUGUI>("DifficultyText").text);
        play.Do("press DownArrow");
        Assert.Equal("HARD", play.Get<TextMeshProUGUI>("DifficultyText").text);

        play.Do("click FrameToggle");
        Assert.False(play.Shown("Frame"));
        play.Do("click CameraShakeToggle");
        Assert.Equal(new Vector2(0f, 100f), play.Get<FreeStyleManager>("FreeStyleManager").targetImage.rectTransform.anchoredPosition);
        play.Do("set SEVolumeSlider 0.4");
        Assert.Equal(0.4f, play.Get<AudioSource>("SE").volume);
        play.Do("click TitleButton");
        Assert.Equal("TitleScene", play.Scene);
    }

    [Fact]
    public void DifficultyStopsAtBothEnds()
    {
        using var play = FreeStyle();
        var first = play.Obj("KeyButton(Clone)#1");
        // At NORMAL, DownArrow changes nothing: the first key button is still the same object, and
        // == would also fail if it had been destroyed and rebuilt.
        play.Do("press DownArrow", "wait 0.05");
        Assert.Equal("NORMAL", play.Get<TextMeshProUGUI>("DifficultyText").text);
        Assert.True(first == play.Obj("KeyButton(Clone)#1"));
        // Three presses from NORMAL end at VERY HARD, so the top end holds as well.
        play.Do("press UpArrow", "press UpArrow", "press UpArrow");
        Assert.Equal("VERY HARD", play.Get<TextMeshProUGUI>("DifficultyText").text);
        Assert.Equal("VeryHard_Q_01", play.Sprite("Thumbnail").name);
    }

    [Fact]
    public void TheSequencerPlaysSlotsInTurnAndSavesAcrossRuns()
    {
        using var play = FreeStyle();
        // KeyButton #1 is Q and #6 is Y; DurationSlider#2 gives slot 2 a duration of 2.
        play.Do("drag KeyButton(Clone)#1 Slot(Clone)#1", "drag KeyButton(Clone)#6 Slot(Clone)#2", "set DurationSlider#2 2");
        Assert.Equal(KeyCode.Q, Slot(play, 1).assignedKey);
        Assert.Equal("Y", Slot(play, 2).keyText.text);
        Assert.False(play.Shown("DragIcon"));

        play.Do("click PlaySequenceButton");
        Assert.Equal(Highlight, play.Get<Image>("PlaySequenceButton").color);
        Assert.Equal("Normal_Q_01", play.Sprite("Screen").name);
        // Traced timing: Y's video has started by 1 s, slot 1's frames are back on Screen by 3 s,
        // and Y has played a second time by 4.5 s.
        play.Do("wait 1");
        Assert.Equal(1, play.Count("play Normal_Y_Movie1"));
        play.Do("wait 2");
        Assert.True(play.Shown("Screen"));
        play.Do("wait 1.5");
        Assert.Equal(2, play.Count("play Normal_Y_Movie1"));
        // After Stop, 3 more seconds bring no further Y playback, and the button goes back to
        // white.
        play.Do("click StopSequenceButton", "wait 3");
        Assert.Equal(2, play.Count("play Normal_Y_Movie1"));
        Assert.Equal(Color.white, play.Get<Image>("PlaySequenceButton").color);

        play.Do("set SaveSlotDropdown 2", "click SaveSequenceButton");
        play.Start();
        play.Do("click FreeStyleButton", "set SaveSlotDropdown 2", "click LoadSequenceButton");
        Assert.Equal(KeyCode.Q, Slot(play, 1).assignedKey);
        Assert.Equal(KeyCode.Y, Slot(play, 2).assignedKey);
        Assert.Equal(2f, Slot(play, 2).GetDuration());
    }

    [Fact]
    public void LoadingANeverSavedOrShorterSlotLeavesTheOtherSlots()
    {
        using var play = FreeStyle();
        // Loading a slot that was never saved keeps the dragged Q and logs no exception.
        play.Do("drag KeyButton(Clone)#1 Slot(Clone)#1", "drag KeyButton(Clone)#2 Slot(Clone)#2", "set SaveSlotDropdown 1", "click LoadSequenceButton");
        Assert.Equal(KeyCode.Q, Slot(play, 1).assignedKey);
        Assert.DoesNotContain("Exception", play.Log);

        // The saved data holds a single item, so loading it replaces slot 1 (K, video start 2) and
        // leaves slot 2 with the W dragged from KeyButton #2.
        var shorter = new SequenceSlotSaveData();
        shorter.items.Add(new SequenceItemData { key = KeyCode.K, difficultyIndex = 2, duration = 3f, videoStartIndex = 2 });
        PlayerPrefs.SetString("SavedSequenceSlot_1", JsonUtility.ToJson(shorter));
        play.Do("click LoadSequenceButton");
        Assert.Equal(KeyCode.K, Slot(play, 1).assignedKey);
        Assert.Equal(2, Slot(play, 1).GetVideoStartIndex());
        Assert.Equal(KeyCode.W, Slot(play, 2).assignedKey);
        // Dropdown value 1 reads the PlayerPrefs key SavedSequenceSlot_1, and the logged message
        // names slot 2, one higher.
        Assert.Contains("シーケンスをスロット 2 から読み込みました。", play.Log);
    }

    [Fact]
    public void AStartIndexPastTheClipsWrapsAround()
    {
        using var play = FreeStyle();
        // KeyButton #18 is keyItems[17], the K key; with its third Normal clip removed, only two
        // remain, so start index 2 wraps to 2 mod 2 = 0 and Normal_K_Movie1 plays.
        play.Do("set VideoStartDropdown#3 2", "drag KeyButton(Clone)#18 Slot(Clone)#1");
        Assert.Equal(2, Slot(play, 1).GetVideoStartIndex());
        var manager = play.Get<FreeStyleManager>("FreeStyleManager");
        manager.difficultyCategories[0].keyItems[17].videoItems.RemoveAt(2);
        play.Do("click PlaySequenceButton");
        Assert.Contains("[video] VideoPlayer: play Normal_K_Movie1", play.Log);
    }

    [Fact]
    public void TheSequencePrefabSlidesInLoopsAndIsGone()
    {
        using var play = FreeStyle();
        // F1 brings in the sequence prefab: VerticalImage starts below -100 and is at 0 after 0.6
        // s. It is hidden by 3.2 s, the LoopAnim frame changes within 0.25 s, and the whole prefab
        // is gone by 6.2 s.
        play.Do("press F1", "wait 0.1");
        Assert.Contains("[audio] FreestyleSequencePrefab(Clone): play Sequence_Start", play.Log);
        Assert.True(play.Get<RectTransform>("VerticalImage").anchoredPosition.y < -100f);
        play.Do("wait 0.5");
        Assert.Equal(0f, play.Get<RectTransform>("VerticalImage").anchoredPosition.y);
        play.Do("wait 2.6");
        Assert.False(play.Shown("VerticalImage"));
        var first = play.Sprite("LoopAnim").name;
        play.Do("wait 0.25");
        Assert.NotEqual(first, play.Sprite("LoopAnim").name);
        play.Do("wait 3");
        Assert.False(play.Shown("FreestyleSequencePrefab(Clone)"));
    }

    [Fact]
    public void TheSequencerPanelSlidesOutAndBack()
    {
        using var play = FreeStyle();
        // Each click slides the panel for about a second: out to y -660 with >> shown, then back
        // to -400 with <<.
        play.Do("click PanelToggleButton", "wait 1");
        Assert.Equal(">>", play.Text("PanelToggleText"));
        Assert.Equal(-660f, play.Get<RectTransform>("SequencerPanel").anchoredPosition.y, 0);
        play.Do("click PanelToggleButton", "wait 1");
        Assert.Equal("<<", play.Text("PanelToggleText"));
        Assert.Equal(-400f, play.Get<RectTransform>("SequencerPanel").anchoredPosition.y, 0);
    }
}

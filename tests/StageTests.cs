using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StageTests
{
    // The music starts 0.25 s in; at 120 bpm a beat lasts 0.5 s, so beat b meets the line at 0.25 + b / 2 s.
    static Play StageOne()
    {
        // Starts from TitleScene; the three clicks go through stage select and Stage1Button before
        // StartButton loads Stage1Scene.
        var play = new Play();
        play.Do("click StageSelectButton", "click Stage1Button", "click StartButton");
        return play;
    }

    /// <summary>
    /// Looks the component up anew on each call, because a scene reload brings a new GameManager.
    /// </summary>
    static GameManager Manager(Play play) => play.Get<GameManager>("GameManager");

    [Fact]
    public void NotesAreJudgedOnTheirKeysAndLifeRunsOutWithoutInput()
    {
        using var play = StageOne();
        Assert.Equal("Stage1Scene", play.Scene);
        // The press falls just before beat 0 at 0.25 s.
        play.Do("wait 0.2", "press Space");
        Assert.Equal("PERFECT!", play.Text("JudgeText"));
        Assert.Equal("1 Combo!", play.Text("ComboText"));
        Assert.Equal("Bonus x1.01", play.Text("BonusText"));
        // At about 0.65 s the nearest note is beat 1, a Note_Up as the next test shows, so Space
        // misses and costs 10 life.
        play.Do("wait 0.45", "press Space");
        Assert.Equal("MISS...", play.Text("JudgeText"));
        Assert.Equal(90f, play.Get<Slider>("LifeSlider").value);
        play.Do("wait 1");
        // The score is padded to eight digits; StartsWith leaves the rest of the text unchecked.
        Assert.StartsWith("Score: 00000101", play.Text("ScoreText"));

        // With no presses, the passing notes drain the remaining 90 life within these ten seconds.
        play.Do("wait 10");
        Assert.True(play.Shown("GameOverPanel"));
        play.Do("click RestartButton", "wait 0.1");
        Assert.Equal("Stage1Scene", play.Scene);
        Assert.False(play.Shown("GameOverPanel"));
        // The stealth toggle hides the play UI through its CanvasGroup alpha, not by deactivating
        // objects.
        play.Do("click StealthToggle");
        Assert.Equal(0f, play.Get<CanvasGroup>("PlayUI").alpha);
        play.Do("wait 12", "click TitleButton");
        // TitleButton leads to the stage's waiting room, not to TitleScene.
        Assert.Equal("Stage1WaitingRoom", play.Scene);
    }

    [Fact]
    public void EachArrowKeyMatchesItsOwnNotes()
    {
        using var play = StageOne();
        // The waits add up to 0.7, 1.15, 1.65, 3.1 and 3.55 s, each just before its beat at 0.75,
        // 1.25, 1.75, 3.25 and 3.75 s.
        play.Do("wait 0.7", "press UpArrow");            // beat 1: Note_Up
        Assert.Equal("PERFECT!", play.Text("JudgeText"));
        play.Do("wait 0.45", "press DownArrow");         // beat 2: Note_Space
        Assert.Equal("MISS...", play.Text("JudgeText"));
        play.Do("wait 0.5", "press DownArrow");          // beat 3: Note_Down
        Assert.Equal("PERFECT!", play.Text("JudgeText"));
        play.Do("wait 1.45", "press LeftArrow");         // beat 6: Note_Left
        Assert.Equal("PERFECT!", play.Text("JudgeText"));
        play.Do("wait 0.45", "press RightArrow");        // beat 7: Note_Right
        Assert.Equal("PERFECT!", play.Text("JudgeText"));
    }

    [Fact]
    public void AutoplayClearsWithRankSAndSavesAcrossRuns()
    {
        using var play = StageOne();
        // Autoplay hits every note, and 52 s runs past the song's end to the result panel.
        play.Do("set AutoToggle on", "wait 52");
        Assert.Equal("S", play.Text("ResultRankText"));
        Assert.Equal("Accuracy: 100.00%", play.Text("ResultAccuracyText"));
        string score = play.Text("ResultScoreText");
        play.Do("click ResultToTitleButton");
        Assert.Equal("Stage1WaitingRoom", play.Scene);
        // The best score and rank come back from the prefs file, in the same text as the result.
        Assert.Equal("Best Score: " + score, play.Text("ScoreText"));
        Assert.Equal("Rank: S", play.Text("RankText"));

        // Start resets the world but keeps the prefs file, so the Stage2 unlock below can only
        // come from the saved clear.
        play.Start();
        play.Do("click StageSelectButton");
        Assert.True(play.Get<Button>("Stage2Button").interactable);
        Assert.False(play.Shown("Stage2Lock"));
        Assert.False(play.Get<Button>("Stage3Button").interactable);
    }

    [Fact]
    public void FullChargeGivesTheBonusAndPlaysACutIn()
    {
        using var play = StageOne();
        play.Do("set AutoToggle on", "wait 33.4");
        Assert.False(play.Shown("CutInCanvas"));
        // At 33.4 s the charge stands at 90 out of its full value.
        Assert.Equal(90f, play.Get<Slider>("ChargeSlider").value);
        play.Do("wait 0.35");                            // autoplay fills the charge just before 33.7 s
        Assert.Contains("[audio] ChargeMaxSE1: play ChargeMax1", play.Log);
        Assert.Equal("ChargeMax1_01", play.Sprite("ChargeMaxEffect1").name);
        play.Do("wait 0.6");
        Assert.True(play.Shown("CutInCanvas"));
        Assert.Contains("[video] CutInVideo: play Reward1", play.Log);
        Assert.Contains("[audio] VoiceSource: play RewardVoice1", play.Log);
        // The full charge is spent when the cut-in starts.
        Assert.True(play.Get<Slider>("ChargeSlider").value < 90f);
        play.Do("wait 4");
        Assert.False(play.Shown("CutInCanvas"));
        play.Do("wait 15");
        Assert.True(int.Parse(play.Text("ResultScoreText").Replace(",", "")) > 100000);
    }

    [Fact]
    public void ChargeFillsOnlyAtFullTensionAndAtMostThreeCutInsPlay()
    {
        using var play = StageOne();
        var gm = Manager(play);
        // At 50 per hit, autoplay's hits at 0.25 and 0.75 s fill the tension bar, and the charge
        // has not moved yet.
        gm.tensionIncreaseAmount = 50f;
        play.Do("set AutoToggle on", "wait 1");
        Assert.Equal(1f, play.Get<Image>("TensionFill").fillAmount);
        Assert.Equal(0f, play.Get<Slider>("ChargeSlider").value);
        play.Do("wait 0.5");
        // Only the hit at 1.25 s, made at full tension, adds 10 to the charge.
        Assert.Equal(10f, play.Get<Slider>("ChargeSlider").value);

        gm.tensionIncreaseAmount = 100f;
        gm.chargeIncreaseAmount = 50f;                   // two hits a fill, so each effect set ends before the next
        play.Do("wait 52");
        Assert.Equal(3, play.Count("[video] CutInVideo: play"));
        Assert.Contains("Reward3", play.Log);
        var sets = System.Text.RegularExpressions.Regex.Matches(play.Log, @"play ChargeMax(\d)");
        // The effect sets are logged in the order 1, 2, 3, one set for each cut-in.
        Assert.Equal("123", string.Concat(System.Linq.Enumerable.Select(sets, m => m.Groups[1].Value)));
        int score = int.Parse(play.Text("ResultScoreText").Replace(",", ""));
        Assert.InRange(score, 300000, 400000);  // the max bonus three times, no more
    }

    [Fact]
    public void RankFollowsTheThresholdsFromTheTopDown()
    {
        using var play = StageOne();
        // Accuracy tops out at 100%, so a threshold of 101 can never be met and the check falls
        // through to A.
        Manager(play).rankS = 101f;
        play.Do("set AutoToggle on", "wait 52");
        Assert.Equal("A", play.Text("ResultRankText"));
        Assert.Equal(Manager(play).colorA, play.Get<Text>("ResultRankText").color);

        play.Do("click ResultRestartButton", "wait 0.1");
        var gm = Manager(play);
        // With every threshold out of reach, the rank falls to D.
        gm.rankS = gm.rankA = gm.rankB = gm.rankC = 101f;
        play.Do("set AutoToggle on", "wait 52");
        Assert.Equal("D", play.Text("ResultRankText"));
    }

    [Fact]
    public void NotesLeftAtTheEndOfARowCountAsMisses()
    {
        using var play = StageOne();
        // A huge threshold keeps notes from being missed for lateness while they pass the line.
        Manager(play).autoMissThreshold = 10000f;
        play.Do("wait 4.1");
        Assert.Equal(100f, play.Get<Slider>("LifeSlider").value);
        play.Do("wait 0.3");
        // Life drops from 100 to 30: seven misses of 10 when the row ends, and the notes stay on
        // screen.
        Assert.Equal(30f, play.Get<Slider>("LifeSlider").value);
        Assert.Equal("MISS...", play.Text("JudgeText"));
        Assert.True(play.Shown("Note_Space"));
    }

    [Fact]
    public void CharacterTensionBarAndComboFollowThePlay()
    {
        using var play = StageOne();
        Assert.Equal("Wait_Low_01", play.Sprite("WaitingAnim").name);
        Manager(play).tensionIncreaseAmount = 50f;
        play.Do("wait 0.2", "press Space");
        Assert.Equal("Action_Mid_01", play.Sprite("ActionAnim").name);
        // One hit at 50 per hit leaves the tension bar at half, which picks the Mid sprite set.
        Assert.Equal(0.5f, play.Get<Image>("TensionFill").fillAmount);
        Assert.Equal("1 Combo!", play.Text("ComboText"));
        play.Do("wait 0.1");
        Assert.StartsWith("Wait_Mid", play.Sprite("WaitingAnim").name);
        Assert.Contains("[audio] LoopSE: play Loop_Mid", play.Log);
        play.Do("wait 0.7");
        // By about 1 s the action sprite has been switched off again.
        Assert.False(play.Get<Image>("ActionAnim").enabled);

        play.Do("wait 0.15", "press UpArrow");
        Assert.Equal(0.4f, play.Get<Image>("TensionFill").fillAmount, 3);  // the passed Note_Up and the wrong key
        play.Do("wait 0.6");
        // The misses break the combo and hide its text.
        Assert.False(play.Shown("ComboText"));
    }

    /// <summary>
    /// Reads a hand's turn about the z axis in degrees.
    /// </summary>
    static float Angle(Play play, string hand)
    {
        var q = play.Obj(hand).transform.localRotation;
        // For a rotation only about z, z = sin(θ/2) and w = cos(θ/2), so 2·atan2(z, w) gives θ; a
        // half turn gives z = -1 and w = 0, which yields -180.
        return (float)(2.0 * System.Math.Atan2(q.z, q.w) * 180.0 / System.Math.PI);
    }

    [Fact]
    public void ClockHandsTurnOverTheSong()
    {
        using var play = StageOne();
        play.Do("wait 24");
        // After 24 s, -180 and -15 mean the long hand turns -7.5 degrees a second and the short
        // hand -0.625.
        Assert.Equal(-180f, Angle(play, "LongHand"), 0);
        Assert.Equal(-15f, Angle(play, "ShortHand"), 0);
        play.Do("call Clock StopTimer", "wait 2");
        Assert.Equal(-180f, Angle(play, "LongHand"), 0);
        play.Do("call Clock ResetTimer", "wait 0.5");
        // After the reset, half a second at -7.5 degrees a second gives -3.75, which rounds to -4.
        Assert.Equal(-4f, Angle(play, "LongHand"), 0);
    }

    [Fact]
    public void ChargeMaxEffectSetsPlayInOrderRandomlyOrRepeating()
    {
        using var play = StageOne();
        play.Do("call ChargeMaxEffectController PlayEffect");
        Assert.Equal("ChargeMax1_01", play.Sprite("ChargeMaxEffect1").name);
        play.Do("call ChargeMaxEffectController PlayEffect", "wait 0.6");
        Assert.False(play.Shown("ChargeMaxEffect1"));
        for (int i = 0; i < 3; i++) play.Do("call ChargeMaxEffectController PlayEffect", "wait 0.6");
        var order = System.Text.RegularExpressions.Regex.Matches(play.Log, @"play ChargeMax(\d)");
        // Five calls log four sets, so one call starts nothing, and after set 3 the order wraps
        // back to 1.
        Assert.Equal("1231", string.Concat(System.Linq.Enumerable.Select(order, m => m.Groups[1].Value)));

        var effects = play.Get<ChargeMaxEffectController>("ChargeMaxEffectController");
        effects.repeat = true;
        effects.useRandom = true;
        play.Do("call ChargeMaxEffectController PlayEffect", "wait 5");
        // Count includes the four sets logged earlier, so one call must log at least four more
        // within five seconds.
        Assert.True(play.Count("play ChargeMax") >= 8);
    }
}

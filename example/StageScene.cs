// The host's part: Stage{N}Scene, the rhythm play, built in code as the editor would have laid it
// out, with every field the scripts read wired.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// Stage scenes are registered by number, and each one is built by wiring a GameManager, a
/// NoteSpawner, the HUD, a character controller and the cut-in video. These all share one Bpm and
/// one song length.
/// </summary>
public static class StageScene
{
    /// <summary>12 rows of 8 beats, mixing all five keys (S Space, U Up, D Down, L Left, R Right, - rest).</summary>
    public static readonly string[] Chart =
    {
        "SUSDS-LR", "SSUU-DDS", "LRLR-SSU", "S-UDLRSS", "SUDS-LRS", "USUS-DSD",
        "LLRR-SUS", "S-SUSDSL", "RSLS-USD", "SUDLR-SS", "DSUS-LRS", "SLSR-SUS",
    };

    /// <summary>
    /// Sets both the GameManager tempo and the song length below, so the audio clip, clock and
    /// chart stay in step.
    /// </summary>
    const float Bpm = 120f;

    public static void Register()
    {
        // Registers one builder per stage, from 1 to MenuScenes.StageCount inclusive, under names
        // such as "Stage3Scene".
        for (int n = 1; n <= MenuScenes.StageCount; n++)
        {
            // A C# for loop shares its variable across iterations. Without this copy, every lambda
            // would see n after the loop ended (StageCount + 1) and build the wrong stage.
            int stage = n;
            EngineHost.Register($"Stage{stage}Scene", () => Stage(stage));
        }
    }

    static void Stage(int stage)
    {
        // There are 12 rows of 8 beats, so 96 beats; at 120 bpm a beat lasts 0.5 s, giving 48
        // seconds. The same value sizes the song clip and the clock's songDuration.
        float songLength = Chart.Length * 8 * 60f / Bpm;
        var gm = Build.Add<GameManager>("GameManager");
        gm.bpm = Bpm;
        gm.gameObject.AddComponent<AudioSource>().clip = Build.Sound($"Stage{stage}Song", songLength);

        var canvas = Build.Canvas().transform;
        var playUi = Build.Ui("PlayUI", canvas, 0f, 0f, 1920f, 1080f);
        // The CanvasGroup sits on PlayUI, so anything driven through stealthTargetCanvasGroup
        // affects only PlayUI's children.
        gm.stealthTargetCanvasGroup = playUi.gameObject.AddComponent<CanvasGroup>();

        var row = Build.Image("ActiveRow", playUi, "Row", -400f, 0f, 800f, 120f).rectTransform;
        // The same row RectTransform goes to both the GameManager and the spawner below, so notes
        // and the judge line share one area.
        gm.activeRowArea = row;
        gm.judgeLine = Build.Image("JudgeLine", row, "JudgeLine", 0f, 0f, 8f, 120f).rectTransform;
        gm.judgeText = Build.Text("JudgeText", row);
        // The judge text starts inactive.
        gm.judgeText.gameObject.SetActive(false);

        // The note is built with no parent and kept as a prefab, so the spawner has a template
        // outside the live hierarchy.
        var notePrefab = Build.Image("Note", null, "Note", 0f, 0f, 60f, 60f).gameObject.AddComponent<Note>();
        EngineHost.KeepAsPrefab(notePrefab.gameObject);
        var spawner = Build.Add<NoteSpawner>("NoteSpawner");
        // The List constructor copies Chart, so changes the spawner makes to its list leave the
        // static array untouched.
        spawner.chart = new List<string>(Chart);
        spawner.notePrefab = notePrefab;
        spawner.activeRowArea = row;

        // Both sliders use a 0 to 100 range; life is passed 100 and charge 0 as the third value.
        gm.lifeSlider = Build.Slider("LifeSlider", playUi, 0f, 100f, 100f);
        gm.chargeSlider = Build.Slider("ChargeSlider", playUi, 0f, 100f, 0f);
        gm.chargeFillImage = Build.Image("ChargeFill", gm.chargeSlider.transform, "Gauge");
        var tensionBar = Build.Image("TensionBar", playUi, "GaugeFrame").gameObject.AddComponent<TensionBar>();
        tensionBar.fillImage = Build.Image("TensionFill", tensionBar.transform, "Gauge");
        // The GameManager and the TensionBar hold the same fill Image, so a change through either
        // reference shows on the one gauge.
        gm.tensionFillImage = tensionBar.fillImage;
        gm.tensionBar = tensionBar;
        gm.scoreText = Build.Text("ScoreText", playUi, "Score: 00000000", 700f, 480f);
        gm.bonusText = Build.Text("BonusText", playUi, "", 700f, 420f);
        var combo = Build.Add<ComboDisplay>("ComboDisplay", playUi);
        combo.comboText = Build.Text("ComboText", combo.transform, "", 0f, 200f);
        gm.comboDisplay = combo;

        var clock = Build.Image("Clock", playUi, "Clock", 800f, -380f, 200f, 200f).gameObject.AddComponent<ClockTimer>();
        // Receives the 48-second length computed above, matching the song clip.
        clock.songDuration = songLength;
        clock.longHand = Build.Image("LongHand", clock.transform, "LongHand").rectTransform;
        clock.shortHand = Build.Image("ShortHand", clock.transform, "ShortHand").rectTransform;

        // The controller gets four waiting frame sets of 4 frames and four action sets of 3
        // frames, plus looped sound clips played through one shared source.
        var character = Build.Add<TestSceneController>("TestSceneController");
        character.gameManager = gm;
        character.waitingAnimator = Animator("WaitingAnim", playUi);
        character.actionAnimator = Animator("ActionAnim", playUi);
        character.waitingLow = Build.Frames("Wait_Low", 4);
        character.waitingMid = Build.Frames("Wait_Mid", 4);
        character.waitingHigh = Build.Frames("Wait_High", 4);
        character.waitingMax = Build.Frames("Wait_Max", 4);
        character.actionLow = Build.Frames("Action_Low", 3);
        character.actionMid = Build.Frames("Action_Mid", 3);
        character.actionHigh = Build.Frames("Action_High", 3);
        character.actionMax = Build.Frames("Action_Max", 3);
        character.loopAudioSource = Build.Source("LoopSE", character.transform);
        character.seLow = Build.Sound("Loop_Low", 2f);
        character.seMid = Build.Sound("Loop_Mid", 2f);
        character.seHigh = Build.Sound("Loop_High", 2f);

        var effects = Build.Add<ChargeMaxEffectController>("ChargeMaxEffectController", playUi);
        // Builds three effect sets, numbered 1 to 3. Each has its own full-screen image, starting
        // inactive, along with a sound source and 5 animation frames.
        for (int i = 1; i <= 3; i++)
        {
            var image = Build.Image($"ChargeMaxEffect{i}", effects.transform, null, 0f, 0f, 1920f, 1080f);
            image.gameObject.SetActive(false);
            effects.effectSets.Add(new ChargeMaxEffectController.ChargeEffectSet
            {
                effectSE = Build.Source($"ChargeMaxSE{i}", effects.transform, Build.Sound($"ChargeMax{i}", 1f)),
                animationFrames = Build.Frames($"ChargeMax{i}", 5),
                targetImage = image,
            });
        }

        // The toggles hang from the root canvas, not PlayUI, so the PlayUI CanvasGroup does not
        // cover them.
        gm.autoToggle = Build.Toggle("AutoToggle", canvas);
        gm.stealthToggle = Build.Toggle("StealthToggle", canvas);

        // The game-over and result panels are full-screen children of the root canvas, each with
        // two buttons at x = -200 and x = 200.
        var gameOver = Build.Image("GameOverPanel", canvas, "GameOver", 0f, 0f, 1920f, 1080f).gameObject;
        gm.gameOverPanel = gameOver;
        gm.restartButton = Build.Button("RestartButton", gameOver.transform, null, -200f, -300f);
        gm.titleButton = Build.Button("TitleButton", gameOver.transform, null, 200f, -300f);

        var result = Build.Image("ResultPanel", canvas, "Result", 0f, 0f, 1920f, 1080f).gameObject;
        gm.resultPanel = result;
        gm.resultScoreText = Build.Text("ResultScoreText", result.transform, "", 0f, 200f);
        gm.resultRankText = Build.Text("ResultRankText", result.transform, "", 0f, 0f);
        gm.resultAccuracyText = Build.Text("ResultAccuracyText", result.transform, "", 0f, -150f);
        gm.resultRestartButton = Build.Button("ResultRestartButton", result.transform, null, -200f, -350f);
        gm.resultToTitleButton = Build.Button("ResultToTitleButton", result.transform, null, 200f, -350f);
        gm.scoreRollSFX = Build.Source("ScoreRollSFX", result.transform, Build.Sound("ScoreRoll", 3f));
        gm.rankStampSFX = Build.Source("RankStampSFX", result.transform, Build.Sound("RankStamp", 1f));

        gm.buttonAudio = Build.Source("ButtonAudio", gm.transform, Build.Sound("Click", 0.1f));
        gm.buttonClickClipLow = Build.Sound("Click_Low", 0.1f);
        gm.buttonClickClipMid = Build.Sound("Click_Mid", 0.1f);
        gm.buttonClickClipHigh = Build.Sound("Click_High", 0.1f);
        gm.buttonClickClipMax = Build.Sound("Click_Max", 0.1f);

        // The video player renders into a RenderTexture, which the RawImage on the cut-in screen
        // then displays.
        var cutIn = Build.Canvas("CutInCanvas", canvas).gameObject;
        var cutInScreen = Build.Image("CutInScreen", cutIn.transform, null, 0f, 0f, 1920f, 1080f).gameObject;
        gm.cutInCanvas = cutIn;
        gm.cutInVideoRawImage = cutInScreen.AddComponent<RawImage>();
        gm.cutInVideoPlayer = Build.Add<VideoPlayer>("CutInVideo");
        gm.cutInVideoPlayer.targetTexture = new RenderTexture("CutInTexture");
        gm.cutInVideoRawImage.texture = gm.cutInVideoPlayer.targetTexture;
        var voice = Build.Source("VoiceSource", gm.transform);
        // This fills the rewardPatterns array the GameManager already sized, and its length sets
        // how many patterns exist. The names are 1-based, so slot 0 is "Reward1", and every
        // pattern shares the single voice source.
        for (int i = 0; i < gm.rewardPatterns.Length; i++)
        {
            gm.rewardPatterns[i] = new GameManager.CutInPattern
            {
                name = $"Reward{i + 1}",
                videoClip = Build.Video($"Reward{i + 1}", 4),
                voiceClip = Build.Sound($"RewardVoice{i + 1}", 3f),
                targetAudioSource = voice,
            };
        }
    }

    /// <summary>
    /// Builds a 500x700 image at (-600, -100) with a UISpriteAnimator. Its targetImage is set
    /// through Build.Wire, which takes the field name as a string.
    /// </summary>
    static UISpriteAnimator Animator(string name, Transform parent)
    {
        var image = Build.Image(name, parent, null, -600f, -100f, 500f, 700f);
        var animator = image.gameObject.AddComponent<UISpriteAnimator>();
        Build.Wire(animator, "targetImage", image);
        return animator;
    }
}

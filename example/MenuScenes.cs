// The host's part: the title, stage select, waiting-room and option scenes, built in code as the
// editor would have laid them out, with every field the scripts read wired.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// Registers builders for the title, stage select and option scenes, plus one waiting room per
/// stage. Each builder lays out a canvas and wires the script fields that scene needs. StageCount
/// sets how many waiting rooms, save entries and stage buttons there are. Title sets
/// VideoController's fields by name through Build.Wire, and each waiting room is told its stage,
/// its play scene and its neighbouring rooms.
/// </summary>
public static class MenuScenes
{
    public const int StageCount = 18;

    public static void Register()
    {
        EngineHost.Register("TitleScene", Title);
        EngineHost.Register("SelectScene", Select);
        EngineHost.Register("OptionScene", Option);
        for (int n = 1; n <= StageCount; n++)
        {
            // A per-iteration copy is needed because the for variable is shared across iterations,
            // so a lambda capturing n would see 19 after the loop.
            int stage = n;
            EngineHost.Register($"Stage{stage}WaitingRoom", () => WaitingRoom(stage));
        }
    }

    static void Title()
    {
        var save = Build.Add<SaveManager>("SaveManager");
        // One StageData per stage, with only the first unlocked.
        for (int i = 0; i < StageCount; i++) save.allStages.Add(new StageData { isUnlocked = i == 0 });
        Build.Add<TitleInitializer>("TitleInitializer");

        var canvas = Build.Canvas().transform;
        var background = Build.Image("Background", canvas, "Title_BG", 0f, 0f, 1920f, 1080f);
        background.gameObject.AddComponent<SimpleHandShake>();
        var character = Build.Image("Character", canvas, "Chara_Light_01", 400f, -100f, 600f, 900f);
        var eyes = character.gameObject.AddComponent<SimpleEyeAnimation>();
        // Frames makes Chara_Light_01 and Chara_Light_02, so the character's starting sprite is
        // the first light frame.
        eyes.lightSprites = Build.Frames("Chara_Light", 2);
        eyes.blinkSprites = Build.Frames("Chara_Blink", 3);

        var menuObject = Build.Ui("Menu", canvas, -500f, 0f, 400f, 600f).gameObject;
        var menu = menuObject.AddComponent<TitleMenu>();
        var menuPanel = menuObject.transform;
        // The four menu actions are added as click listeners. The OP, ED and credit buttons get
        // none here and are handed to VideoController and CreditPanelManager instead.
        Build.Button("StageSelectButton", menuPanel, menu.OnStageSelect, 0f, 200f);
        Build.Button("FreeStyleButton", menuPanel, menu.OnFreeStyle, 0f, 120f);
        Build.Button("OptionButton", menuPanel, menu.OnOption, 0f, 40f);
        Build.Button("QuitButton", menuPanel, menu.OnQuitGame, 0f, -40f);
        var opButton = Build.Button("OPButton", menuPanel, null, 0f, -120f);
        var edButton = Build.Button("EDButton", menuPanel, null, 0f, -200f);
        // The lock image is a child of the ED button and carries EdButtonLock.
        Build.Image("EDLock", edButton.transform, "Lock").gameObject.AddComponent<EdButtonLock>();
        var creditButton = Build.Button("CreditButton", menuPanel, null, 0f, -280f);

        var screen = Build.Image("VideoScreen", canvas, null, 0f, 0f, 1920f, 1080f).gameObject;
        var rawImage = screen.AddComponent<RawImage>();
        var player = screen.AddComponent<VideoPlayer>();
        player.targetTexture = new RenderTexture("MovieTexture");
        rawImage.texture = player.targetTexture;
        // The video screen holds an Image, a RawImage and a VideoPlayer that share one
        // RenderTexture, and it starts inactive.
        screen.SetActive(false);

        var video = Build.Add<VideoController>("VideoController");
        // Wire assigns by field name, so each string must match a field on VideoController; the OP
        // and ED clips are 90 and 120 seconds long.
        Build.Wire(video, "videoPlayer", player);
        Build.Wire(video, "uiContainer", menuObject);
        Build.Wire(video, "opVideoClip", Build.Video("OP", 90));
        Build.Wire(video, "edVideoClip", Build.Video("ED", 120));
        Build.Wire(video, "opButton", opButton);
        Build.Wire(video, "edButton", edButton);

        var credits = Build.Add<CreditPanelManager>("CreditPanelManager");
        var panel = Build.Button("CreditPanel", canvas, null, 0f, 0f);
        // The credit panel is a Button tinted 70 percent black, so the same object serves as the
        // panel and as the background overlay button.
        panel.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.7f);
        Build.Text("CreditText", panel.transform, "Credits: music, art and script by the team");
        credits.creditPanel = panel.gameObject;
        credits.openCreditButton = creditButton;
        credits.closeCreditButton = Build.Button("CreditCloseButton", panel.transform, null, 0f, -300f);
        credits.backgroundOverlayButton = panel;
    }

    static void Select()
    {
        var menu = Build.Add<StageSelectMenu>("StageSelectMenu");
        menu.lockPanels = new List<GameObject>();
        var canvas = Build.Canvas().transform;
        for (int n = 1; n <= StageCount; n++)
        {
            string room = $"Stage{n}WaitingRoom";
            // Buttons run six to a row, 200 apart from x = -500, with rows 150 apart down from y =
            // 200. Stage 1 sits at (-500, 200), stage 6 at (500, 200), stage 7 at (-500, 50) and
            // stage 18 at (500, -100). room is declared inside the loop, so each listener keeps
            // its own scene name.
            var button = Build.Button($"Stage{n}Button", canvas, () => menu.GoToWaitingRoom(room), (n - 1) % 6 * 200f - 500f, 200f - (n - 1) / 6 * 150f);
            // Lock panels are added in stage order, so lockPanels[n - 1] belongs to stage n.
            menu.lockPanels.Add(Build.Image($"Stage{n}Lock", button.transform, "Lock").gameObject);
        }
        Build.Button("BackButton", canvas, menu.OnBack, -800f, -450f);
    }

    static void WaitingRoom(int stage)
    {
        var ui = Build.Add<StageUIController>("StageUIController");
        // The stage index is zero-based, in step with the save list built in Title.
        ui.currentStageIndex = stage - 1;
        ui.playSceneName = $"Stage{stage}Scene";
        // Stage 18 gets an empty next-room name and stage 1 an empty back-room name; every other
        // stage names its neighbours.
        ui.nextWaitingSceneName = stage < StageCount ? $"Stage{stage + 1}WaitingRoom" : "";
        ui.backWaitingSceneName = stage > 1 ? $"Stage{stage - 1}WaitingRoom" : "";

        var canvas = Build.Canvas().transform;
        Build.Text("StageTitle", canvas, $"Stage {stage}", 0f, 400f);
        ui.stageArtImage = Build.Image("StageArt", canvas, $"Stage{stage}_Art", 0f, 100f, 800f, 450f);
        ui.scoreText = Build.Text("ScoreText", canvas, "", 0f, -200f);
        ui.rankText = Build.Text("RankText", canvas, "", 0f, -260f);
        ui.startButton = Build.Button("StartButton", canvas, null, 0f, -380f);
        ui.backToTitleButton = Build.Button("BackToSelectButton", canvas, null, -700f, -450f);
        // The next-stage button is stored as its GameObject, while the back-stage button is stored
        // as a Button.
        ui.nextStageButton = Build.Button("NextStageButton", canvas, null, 800f, 0f).gameObject;
        ui.backStageButton = Build.Button("BackStageButton", canvas, null, -800f, 0f);
    }

    static void Option()
    {
        var canvas = Build.Canvas().transform;
        var settings = Build.Add<AudioSettings>("AudioSettings");
        settings.audioMixer = new AudioMixer("MainMixer");
        // The three volume sliders start at 1, with a minimum of 0.0001 rather than 0.
        settings.bgmSlider = Build.Slider("BGMSlider", canvas, 0.0001f, 1f, 1f);
        settings.seSlider = Build.Slider("SESlider", canvas, 0.0001f, 1f, 1f);
        settings.voiceSlider = Build.Slider("VoiceSlider", canvas, 0.0001f, 1f, 1f);

        var bgm = Build.Add<BGMPlayer>("BGMPlayer");
        bgm.outputMixerGroup = new AudioMixerGroup("BGM");
        // The tracks are kept in list order, and the third has an empty display name.
        bgm.trackList.Add(new BGMTrack { trackName = "Morning Rehearsal", audioClip = Build.Sound("BGM_Rehearsal", 150f) });
        bgm.trackList.Add(new BGMTrack { trackName = "Stage Lights", audioClip = Build.Sound("BGM_StageLights", 180f) });
        bgm.trackList.Add(new BGMTrack { trackName = "", audioClip = Build.Sound("BGM_Encore", 200f) });
        // The track dropdown is built with no options.
        bgm.trackDropdown = Build.Dropdown<Dropdown>("TrackDropdown", canvas);
        bgm.volumeSlider = Build.Slider("VolumeSlider", canvas, 0f, 1f, 1f);
        Build.Button("PlayButton", canvas, bgm.Play);
        Build.Button("StopButton", canvas, bgm.Stop);

        var exit = Build.Add<ExitGame>("ExitGame");
        Build.Button("TitleButton", canvas, exit.GoToTitle);
        Build.Button("QuitButton", canvas, exit.QuitGame);
    }
}

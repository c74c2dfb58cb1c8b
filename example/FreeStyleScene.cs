// The host's part: the FreeStyle scene (key performance and the sequencer), built in code as the
// editor would have laid it out, with its prefabs and every field the scripts read wired.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// Registers a builder for the scene named FreeStyle. The builder lays out one canvas and wires a
/// FreeStyleManager to its screen, video, frame, toggles, buttons, sound, key containers and
/// sequencer panel. Category fills three difficulty categories with one item per entry of Keys. The
/// key button, sequencer slot and sequence overlay are built with no parent and passed to
/// EngineHost.KeepAsPrefab, then stored on the fields that take them.
/// </summary>
public static class FreeStyleScene
{
    /// <summary>The 24 keys of each category, in the order the buttons are laid out (12 left, 12 right).</summary>
    public static readonly KeyCode[] Keys =
    {
        KeyCode.Q, KeyCode.W, KeyCode.E, KeyCode.R, KeyCode.T, KeyCode.Y, KeyCode.U, KeyCode.I,
        KeyCode.O, KeyCode.P, KeyCode.A, KeyCode.S, KeyCode.D, KeyCode.F, KeyCode.G, KeyCode.H,
        KeyCode.J, KeyCode.K, KeyCode.L, KeyCode.Z, KeyCode.X, KeyCode.C, KeyCode.Comma, KeyCode.Period,
    };

    public static void Register() => EngineHost.Register("FreeStyle", Scene);

    static void Scene()
    {
        var canvas = Build.Canvas().transform;
        var manager = Build.Add<FreeStyleManager>("FreeStyleManager");

        manager.targetPanelImage = Build.Image("Panel", canvas, "Panel", 0f, 0f, 1920f, 1080f);
        // The screen image and the video screen share one position and size, so either one fills
        // the same area inside the frame.
        manager.targetImage = Build.Image("Screen", canvas, null, 0f, 100f, 960f, 540f);
        var screenVideo = Build.Ui("ScreenVideo", canvas, 0f, 100f, 960f, 540f).gameObject;
        manager.targetRawImage = screenVideo.AddComponent<RawImage>();
        // The video screen starts inactive. Its RawImage and the VideoPlayer share one
        // RenderTexture, set below, which carries the video frames to the screen.
        screenVideo.SetActive(false);
        manager.videoPlayer = Build.Add<VideoPlayer>("VideoPlayer");
        manager.videoPlayer.targetTexture = new RenderTexture("ScreenTexture");
        manager.targetRawImage.texture = manager.videoPlayer.targetTexture;
        manager.frameImage = Build.Image("Frame", canvas, "ScreenFrame", 0f, 100f, 1000f, 580f);
        manager.frameToggle = Build.Toggle("FrameToggle", canvas, true);
        manager.speedBoostToggle = Build.Toggle("SpeedBoostToggle", canvas);
        // This toggle is not stored on the manager, and only its listener ties it to
        // SetCameraShake. It is switched on before the listener is added, so the starting value is
        // not sent at build time.
        Build.Toggle("CameraShakeToggle", canvas, true).onValueChanged.AddListener(manager.SetCameraShake);

        manager.upButton = Build.Button("UpButton", canvas, null, 800f, 450f);
        manager.downButton = Build.Button("DownButton", canvas, null, 800f, 350f);
        manager.difficultyText = Build.Tmp("DifficultyText", canvas);
        manager.returnToTitleButton = Build.Button("TitleButton", canvas, null, -850f, 480f);

        manager.audioSource = Build.Source("SE", canvas);
        manager.seVolumeSlider = Build.Slider("SEVolumeSlider", canvas, 0f, 1f, 1f);

        manager.leftContainer = Build.Ui("LeftKeys", canvas, -800f, 0f, 200f, 900f);
        manager.rightContainer = Build.Ui("RightKeys", canvas, 800f, 0f, 200f, 900f);
        manager.buttonPrefab = KeyButtonPrefab();

        var panel = Build.Image("SequencerPanel", canvas, "SequencerPanel", 0f, -400f, 1600f, 260f);
        var sliding = panel.gameObject.AddComponent<SlidingPanel>();
        // SlidingPanel slides from the bottom, and its toggle button and label are children of the
        // panel, so they move with it.
        sliding.panelDirection = SlidingPanel.PanelDirection.Bottom;
        sliding.toggleButton = Build.Button("PanelToggleButton", panel.transform, null, 0f, 150f);
        sliding.buttonText = Build.Text("PanelToggleText", sliding.toggleButton.transform);
        // The sequencer container and the play, stop, save and load buttons all sit under the
        // sliding panel.
        manager.sequencerContainer = Build.Ui("Sequencer", panel.transform, 0f, 0f, 1600f, 200f);
        manager.slotPrefab = SlotPrefab();
        manager.playSequenceButton = Build.Button("PlaySequenceButton", panel.transform);
        manager.stopSequenceButton = Build.Button("StopSequenceButton", panel.transform);
        manager.saveSequenceButton = Build.Button("SaveSequenceButton", panel.transform);
        manager.loadSequenceButton = Build.Button("LoadSequenceButton", panel.transform);
        // Three save slots give option indices 0 to 2.
        manager.sequenceSlotDropdown = Build.Dropdown<TMP_Dropdown>("SaveSlotDropdown", panel.transform, "Slot 1", "Slot 2", "Slot 3");

        // Categories are listed in difficulty order, and each sets the title and the text and
        // panel colours shown for it.
        manager.difficultyCategories = new List<DifficultyCategory>
        {
            Category(StageDifficulty.Normal, "NORMAL", Color.white, Color.white),
            Category(StageDifficulty.Hard, "HARD", Color.yellow, new Color(1f, 0.9f, 0.3f)),
            Category(StageDifficulty.VeryHard, "VERY HARD", Color.red, new Color(1f, 0.3f, 0.3f)),
        };

        var spawner = Build.Add<FreestyleTestSpawner>("FreestyleTestSpawner");
        // The spawner is a root object of its own and holds the sequence overlay prefab.
        spawner.freestylePrefab = SequencePrefab();
    }

    /// <summary>Every sixth key plays 1, 2 or 3 video clips; the others play 8 frames with a sound.</summary>
    static DifficultyCategory Category(StageDifficulty difficulty, string title, Color text, Color panel)
    {
        var category = new DifficultyCategory { difficulty = difficulty, displayTitle = title, textColor = text, panelColor = panel };
        for (int i = 0; i < Keys.Length; i++)
        {
            // Names join the difficulty and key names: StageDifficulty.VeryHard with KeyCode.Comma
            // gives VeryHard_Comma.
            string name = $"{difficulty}_{Keys[i]}";
            var item = new KeyAnimationItem { key = Keys[i] };
            if (i % 6 == 5)
            {
                // i / 6 is taken first, so the four video keys get 1 + (i / 6) % 3 clips: index 5
                // (Y) gets 1, 11 (S) gets 2, 17 (K) gets 3, and 23 (Period) wraps back to 1. Each
                // clip lasts 3 seconds with a 3-second voice, named like Normal_S_Movie2 and
                // Normal_S_Voice2.
                int clips = 1 + i / 6 % 3;
                for (int c = 1; c <= clips; c++)
                    item.videoItems.Add(new VideoClipItem { videoClip = Build.Video($"{name}_Movie{c}", 3), soundEffect = Build.Sound($"{name}_Voice{c}", 3f) });
                item.thumbnailSprite = new Sprite($"{name}_Thumb");
            }
            else
            {
                // Frame keys get eight sprites numbered 01 to 08, such as Hard_Q_01, plus a
                // half-second sound, and no thumbnail.
                item.animationFrames = Build.Frames(name, 8);
                item.soundEffect = Build.Sound($"{name}_SE", 0.5f);
            }
            category.keyItems.Add(item);
        }
        return category;
    }

    static FreestyleButton KeyButtonPrefab()
    {
        // Built with no parent, so the prefab is a root object. The Button brings its own Image,
        // and the thumbnail, key label and option-less video-start dropdown are its children.
        var button = Build.Button("KeyButton", null);
        var key = button.gameObject.AddComponent<FreestyleButton>();
        key.thumbnailImage = Build.Image("Thumbnail", button.transform, null, -40f, 0f, 40f, 40f);
        key.keyText = Build.Tmp("KeyText", button.transform);
        key.videoStartDropdown = Build.Dropdown<TMP_Dropdown>("VideoStartDropdown", button.transform);
        // DraggableButton sits on the same object as FreestyleButton.
        button.gameObject.AddComponent<DraggableButton>();
        EngineHost.KeepAsPrefab(button.gameObject);
        return key;
    }

    static SequencerSlotUI SlotPrefab()
    {
        var image = Build.Image("Slot", null, "SlotFrame", 0f, 0f, 180f, 90f);
        var slot = image.gameObject.AddComponent<SequencerSlotUI>();
        slot.thumbnailImage = Build.Image("Thumbnail", slot.transform, null, 0f, 10f, 60f, 40f);
        slot.keyText = Build.Tmp("KeyText", slot.transform);
        slot.videoStartDropdown = Build.Dropdown<TMP_Dropdown>("VideoStartDropdown", slot.transform);
        // Slot durations range from 0.5 to 8 and start at 1.
        slot.durationSlider = Build.Slider("DurationSlider", slot.transform, 0.5f, 8f, 1f);
        slot.arrowObject = Build.Image("Arrow", slot.transform, "Arrow", 100f, 0f, 20f, 20f).gameObject;
        EngineHost.KeepAsPrefab(slot.gameObject);
        return slot;
    }

    static GameObject SequencePrefab()
    {
        var root = Build.Ui("FreestyleSequencePrefab", null, 0f, 0f, 1920f, 1080f);
        var sequence = root.gameObject.AddComponent<FreestyleSequencePrefab>();
        sequence.blackBackground = Build.Image("BlackBackground", root, null, 0f, 0f, 1920f, 1080f);
        // The full-size background has no sprite and is coloured black.
        sequence.blackBackground.color = Color.black;
        sequence.verticalImage = Build.Image("VerticalImage", root, "Sequence_Vertical", 0f, 0f, 600f, 1080f);
        sequence.loopAnimImage = Build.Image("LoopAnim", root, null, 0f, 0f, 1920f, 1080f);
        // The loop image starts without a sprite, and its eight frames are named Sequence_Loop_01
        // to Sequence_Loop_08.
        sequence.animFrames = Build.Frames("Sequence_Loop", 8);
        sequence.startSE = Build.Sound("Sequence_Start", 1f);
        EngineHost.KeepAsPrefab(root.gameObject);
        return root.gameObject;
    }
}

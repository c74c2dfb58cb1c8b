/*
 * Runs one rhythm stage. A judge line sweeps across a row area in time with the DSP audio clock,
 * and each note in that row is hit by a key press or by autoplay, or is missed when the line
 * passes it or the row wraps. Every hit or miss updates score, combo, tension, charge and life.
 * Full tension turns later hits into charge, and full charge grants a bonus and plays the next
 * reward cut-in video with its voice clip. Start schedules the music and wires the UI; Update
 * drives positions, judging and gauges each frame until life reaches zero or the clip ends. The
 * result sequence then saves and animates score and rank, and each exit path stops the video
 * player and music.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.Video;

public class GameManager : MonoBehaviour
{
    [Header("Sequence Settings")]
    public float bpm = 120f;
    public RectTransform activeRowArea;
    public RectTransform judgeLine;
    public float textOffsetY = 100f;
    /// <summary>
    /// Largest distance in pixels between a note and the offset judge line for a key press to pick
    /// that note in Judge. A press with no note in this range counts as neither a hit nor a miss.
    /// </summary>
    public float inputBufferPx = 60f; 
    [Tooltip("ノーツがジャッジラインをどれだけ過ぎたらミスにするか(px)")]
    public float autoMissThreshold = 80f; 

    [Header("Adjustment (微調整)")]
    public float judgeOffset = 0f;
    public float textOffsetX = 0f;

    [Header("Music Sync (DSP精度)")]
    public bool delayMusicBy8thNote = true;
    /// <summary>
    /// Starts at -1, so the first row reached only records its index and does not run OnRowLoop.
    /// </summary>
    private int lastRowProcessed = -1;
    /// <summary>
    /// Extra seconds added to the scheduling delay. dspStartTime includes it, so songPosition and
    /// the notes shift together with the music.
    /// </summary>
    public float musicManualOffset = 0f;

    // 音楽同期用の変数
    private AudioSource bgmAudioSource;
    /// <summary>
    /// DSP clock time at which the music is scheduled to begin. songPosition is measured from it,
    /// so songPosition is negative until playback starts.
    /// </summary>
    private double dspStartTime;
    private bool isMusicStarted = false;
    private float secPerBeat;
    private float songPosition;
    private float songPositionInBeats;
    /// <summary>
    /// One row spans 8 beats; at 120 bpm the judge line takes 4 seconds to cross the row.
    /// </summary>
    private const int BEATS_PER_ROW = 8;

    [Header("Life Settings")]
    public Slider lifeSlider;
    public float maxLife = 100f;
    /// <summary>
    /// Life gained per perfect and lost per miss, applied through ChangeLife and clamped to
    /// 0..maxLife.
    /// </summary>
    public float successRecover = 2f; 
    public float missDamage = 10f;    
    private float currentLife;
    private bool isGameOver = false;
    private bool isCleared = false;

    [Header("UI Panels")]
    public GameObject gameOverPanel;
    public GameObject resultPanel;
    public Button restartButton;
    public Button resultRestartButton;
    public Button titleButton;
    public Button resultToTitleButton;

    [Header("Debug & Toggle Settings")]
    public bool enableDebugKey = true;
    /// <summary>
    /// When on, AutoPlayLogic replaces keyboard input in Update.
    /// </summary>
    public Toggle autoToggle;
    public Toggle stealthToggle;
    public CanvasGroup stealthTargetCanvasGroup;

    [Header("Gauges Balance")]
    public float tensionIncreaseAmount = 2f;
    public float chargeIncreaseAmount = 10f;
    public float tensionDecreaseAmount = 5f; 
    public float chargeDecreaseAmount = 5f;  

    [Header("Gauge Visuals")]
    public Image tensionFillImage;      
    public Image chargeFillImage;       
    public Color tensionColorLow = new Color(0.5f, 0.7f, 1f);  
    public Color tensionColorMid = Color.green;                
    public Color tensionColorHigh = new Color(1f, 0.2f, 0.2f); 
    public Color chargeGoldColor = new Color(1f, 0.84f, 0f);   
    /// <summary>
    /// Hue cycles per second while tension is full; 0.5 gives one full colour cycle every 2
    /// seconds.
    /// </summary>
    public float tensionMaxSpeed = 0.5f; 
    /// <summary>
    /// Sets how fast the charge fill's brightness factor moves back and forth between 0.85 and
    /// 1.15.
    /// </summary>
    public float chargeFlashSpeed = 1f;

    [Header("Result UI")]
    public Text resultScoreText;
    public Text resultRankText;
    public Text resultAccuracyText;
    public AudioSource scoreRollSFX;
    public AudioSource rankStampSFX;
    public int rankMaxFontSize = 300;
    public int rankMinFontSize = 80;

    [Header("Rank Colors & Thresholds")]
    public Color colorS = new Color(1f, 0.85f, 0f);
    public Color colorA = new Color(1f, 0.3f, 0.3f);
    public Color colorB = new Color(1f, 0.6f, 0.2f);
    public Color colorC = new Color(0.5f, 0.5f, 0.8f);
    public Color colorD = new Color(0.4f, 0.4f, 0.4f);
    /// <summary>
    /// Accuracy percentages, checked from S downward with &gt;=, so exactly 95 gives S.
    /// </summary>
    public float rankS = 95f; 
    public float rankA = 80f; 
    public float rankB = 60f; 
    public float rankC = 40f; 

    [Header("Score & Tension")]
    public Text scoreText;
    public Text bonusText;
    /// <summary>
    /// Score multiplier is 1 + combo * this value; at combo 50 with 0.01 a perfect is worth 150
    /// points.
    /// </summary>
    public float bonusPerCombo = 0.01f; 
    /// <summary>
    /// Added to the score each time charge fills.
    /// </summary>
    public int chargeMaxBonusScore = 100000;
    public ComboDisplay comboDisplay;
    public TensionBar tensionBar;
    public Text judgeText;

    public AudioSource buttonAudio;
    [Tooltip("テンション33%未満の時の打鍵音")]
    public AudioClip buttonClickClipLow;
    [Tooltip("テンション33%以上66%未満の時の打鍵音")]
    public AudioClip buttonClickClipMid;
    [Tooltip("テンション66%以上100%未満の時の打鍵音")]
    public AudioClip buttonClickClipHigh;
    [Tooltip("テンション100%(MAX)の時の打鍵音")]
    public AudioClip buttonClickClipMax;

    /// <summary>
    /// One reward entry. Its video plays on the shared cutInVideoPlayer, and its voice plays
    /// through its own targetAudioSource.
    /// </summary>
    [System.Serializable]
    public class CutInPattern
    {
        public string name;

        [Tooltip("演出で再生する動画ファイル")]
        public VideoClip videoClip;

        [Tooltip("動画と同時に再生する音声ファイル")]
        public AudioClip voiceClip;

        public AudioSource targetAudioSource; 
    }

    [Header("Charge & Cut-In Settings")]
    public Slider chargeSlider;
    /// <summary>
    /// Shown only while a cut-in sequence runs.
    /// </summary>
    public GameObject cutInCanvas;

    [Tooltip("動画を表示するRawImage（インスペクターからアタッチ）")]
    public RawImage cutInVideoRawImage;

    [Tooltip("動画を制御するVideoPlayer（インスペクターからアタッチ）")]
    public VideoPlayer cutInVideoPlayer;

    /// <summary>
    /// Taken in order through movieCount. Once every slot has been used, IncreaseCharge stops
    /// adding charge.
    /// </summary>
    public CutInPattern[] rewardPatterns = new CutInPattern[3];
    private float currentCharge = 0f;
    private float maxCharge = 100f;
    /// <summary>
    /// Index of the next reward pattern; it goes up by one each time a cut-in starts.
    /// </summary>
    private int movieCount = 0;
    /// <summary>
    /// While true, Update does not start the result sequence, even if the music has ended.
    /// </summary>
    private bool isCutInPlaying = false;

    private int comboCount = 0;
    private long totalScore = 0;
    private float displayedScore = 0f;
    private float tension = 0f;
    /// <summary>
    /// Tension on a 0..1 scale, as passed to TensionBar.
    /// </summary>
    public float TensionPercentage => tension / 100f;
    private int totalNotesCount = 0;
    private int perfectCount = 0;
    /// <summary>
    /// Optional scene controller: its loop SE is paused during cut-ins, and its action animation
    /// plays on autoplay hits.
    /// </summary>
    private TestSceneController testSceneController;
    /// <summary>
    /// Zero-based stage number taken from the scene name. It is used for saving scores and for
    /// building the waiting-room scene name.
    /// </summary>
    private int currentStageIndex;

    /// <summary>
    /// Note components under activeRowArea. The cache is rebuilt when the child count changes or a
    /// cached note has been destroyed; -1 forces a rebuild on the first call.
    /// </summary>
    private List<Note> activeNotesCache = new List<Note>();
    private int lastActiveRowChildCount = -1;

    void Awake()
    {
        Application.targetFrameRate = 120;
    }

    void Start()
    {
        // Computed once, so changing bpm after Start does not change timing.
        secPerBeat = 60f / bpm;
        bgmAudioSource = GetComponent<AudioSource>();
        testSceneController = FindObjectOfType<TestSceneController>();

        DetectCurrentStage();

        // Loads the saved offset before the first frame, so the first judgments already use it.
        float savedOffset = PlayerPrefs.GetFloat("JudgeOffset", 0f);
        ApplyManualOffset(savedOffset);

        currentLife = maxLife;
        if (lifeSlider)
        {
            lifeSlider.maxValue = maxLife;
            lifeSlider.value = currentLife;
        }

        if (gameOverPanel) gameOverPanel.SetActive(false);
        if (resultPanel) resultPanel.SetActive(false);

        // Cut-in Canvas の初期化
        if (cutInCanvas) cutInCanvas.SetActive(false);

        // VideoPlayerの初期化
        if (cutInVideoPlayer != null)
        {
            cutInVideoPlayer.audioOutputMode = VideoAudioOutputMode.None; // 音声は別途再生するので動画の音声はOFF
            cutInVideoPlayer.isLooping = false;

            // 最初に流れる動画を事前にプリロード（遅延軽減）
            foreach (var pattern in rewardPatterns)
            {
                if (pattern != null && pattern.videoClip != null)
                {
                    // The player holds one clip, so the first pattern that has a clip is prepared.
                    // The sequence prepares again if the player is not prepared.
                    cutInVideoPlayer.clip = pattern.videoClip;
                    cutInVideoPlayer.Prepare();
                    break;
                }
            }
        }

        if (chargeSlider)
        {
            chargeSlider.maxValue = maxCharge;
            chargeSlider.value = 0f;
        }

        if (restartButton) restartButton.onClick.AddListener(RestartGame);
        if (resultRestartButton) resultRestartButton.onClick.AddListener(RestartGame);
        if (titleButton) titleButton.onClick.AddListener(BackToWaitingRoom);
        if (resultToTitleButton) resultToTitleButton.onClick.AddListener(BackToWaitingRoom);

        if (stealthToggle != null)
        {
            stealthToggle.onValueChanged.AddListener(OnStealthToggled);
            // The listener fires only on changes, so the current toggle state is applied once
            // here.
            OnStealthToggled(stealthToggle.isOn); 
        }

        if (buttonAudio != null)
        {
            // Any missing tension-level clip falls back to buttonAudio's own clip, so every level
            // plays the same sound unless overridden.
            if (buttonClickClipLow == null) buttonClickClipLow = buttonAudio.clip;
            if (buttonClickClipMid == null) buttonClickClipMid = buttonAudio.clip;
            if (buttonClickClipHigh == null) buttonClickClipHigh = buttonAudio.clip;
            if (buttonClickClipMax == null) buttonClickClipMax = buttonAudio.clip;
        }

        UpdateBonusText(1.0f);
        Time.timeScale = 1f;

        // Music is scheduled last, after all state and UI have been reset.
        StartCoroutine(PlayMusicWithDSP());
    }

    void DetectCurrentStage()
    {
        string sceneName = SceneManager.GetActiveScene().name;

        // The pattern may appear anywhere in the name. For example, "Stage3Scene" gives index 2
        // and "Stage0Scene" gives -1. A digit run too large for int makes int.Parse throw
        // OverflowException.
        Match match = Regex.Match(sceneName, @"Stage(\d+)Scene");
        if (match.Success)
        {
            currentStageIndex = int.Parse(match.Groups[1].Value) - 1; 
            Debug.Log($"GameManager: 現在のステージを判別しました Index={currentStageIndex}");
        }
        else
        {
            Debug.LogWarning("GameManager: シーン名が命名規則(StageXScene)に一致しません。Index=0として扱います。");
            currentStageIndex = 0; 
        }
    }

    List<Note> GetActiveNotes()
    {
        // With no row area, the cache is returned unchanged, which is empty unless it was filled
        // earlier.
        if (activeRowArea == null) return activeNotesCache;

        int currentChildCount = activeRowArea.childCount;

        // The Exists test uses Unity's overloaded ==, so destroyed notes count as null and trigger
        // a rebuild.
        if (currentChildCount != lastActiveRowChildCount || activeNotesCache.Exists(n => n == null))
        {
            activeNotesCache.Clear();
            // Includes inactive objects and notes on any nested child, not just direct children.
            // The list overload refills activeNotesCache in place.
            activeRowArea.GetComponentsInChildren<Note>(true, activeNotesCache);
            lastActiveRowChildCount = currentChildCount;
        }

        return activeNotesCache;
    }

    void Update()
    {
        // Once the game is over, cleared, not yet scheduled or paused, nothing is updated or
        // judged.
        if (isGameOver || isCleared || !isMusicStarted || Time.timeScale == 0f) return;

        // Measured on the DSP clock rather than frame time, so positions follow the audio even
        // when frames drop.
        songPosition = (float)(UnityEngine.AudioSettings.dspTime - dspStartTime);
        songPositionInBeats = songPosition / secPerBeat;

        // The stage ends only when the clip's length has been reached and the source has stopped.
        // A running cut-in delays the result until it finishes.
        if (songPosition >= bgmAudioSource.clip.length && !bgmAudioSource.isPlaying && !isCutInPlaying)
        {
            StartCoroutine(ShowResultSequence());
            return;
        }

        // Example: at 120 bpm and 9 s, songPositionInBeats is 18 and the row is floor(18 / 8) = 2.
        // Before playback the position is negative, giving row -1 or lower, which never exceeds
        // -1.
        int currentRow = Mathf.FloorToInt(songPositionInBeats / BEATS_PER_ROW);
        if (currentRow > lastRowProcessed)
        {
            // OnRowLoop runs once per detected row change. If a frame skips several rows, it still
            // runs only once.
            if (lastRowProcessed != -1) OnRowLoop();
            lastRowProcessed = currentRow;
        }

        UpdatePositions();
        CheckPassedNotes();
        UpdateGaugeVisuals();

        // The shown score counts toward the real total at up to 100000 points per second.
        displayedScore = Mathf.MoveTowards(displayedScore, totalScore, 100000f * Time.deltaTime);
        if (scoreText) scoreText.text = "Score: " + ((int)displayedScore).ToString("D8");

        if (autoToggle != null && autoToggle.isOn) AutoPlayLogic();
        else CheckInput();
    }

    public void ApplyManualOffset(float value)
    {
        judgeOffset = value;
    }

    void UpdatePositions()
    {
        if (activeRowArea && judgeLine)
        {
            // The line's x is the fraction of the current row already played, times the row width.
            // Example: 18 beats gives 18 % 8 = 2, so 2 / 8 of an 800 px row is 200 px.
            float relativeX = (songPositionInBeats % BEATS_PER_ROW) / BEATS_PER_ROW * activeRowArea.rect.width;
            judgeLine.anchoredPosition = new Vector2(relativeX, judgeLine.anchoredPosition.y);

            if (judgeText)
            {
                judgeText.rectTransform.anchoredPosition = new Vector2(relativeX + textOffsetX, textOffsetY);
            }
        }
    }

    IEnumerator PlayMusicWithDSP()
    {
        if (bgmAudioSource == null || bgmAudioSource.clip == null) yield break;

        float delay = delayMusicBy8thNote ? (secPerBeat / 2.0f) : 0f;
        float totalDelay = delay + musicManualOffset;

        // isMusicStarted is set at once, so Update runs with a negative songPosition until the
        // scheduled time arrives.
        dspStartTime = UnityEngine.AudioSettings.dspTime + totalDelay;
        bgmAudioSource.PlayScheduled(dspStartTime);
        isMusicStarted = true;
        yield return null;
    }

    void PlayButtonSFX()
    {
        if (buttonAudio == null) return;

        AudioClip clipToPlay = null;

        // Uses the same 33/66/100 thresholds as the tension gauge colours.
        if (tension >= 100f) clipToPlay = buttonClickClipMax;
        else if (tension >= 66f) clipToPlay = buttonClickClipHigh;
        else if (tension >= 33f) clipToPlay = buttonClickClipMid;
        else clipToPlay = buttonClickClipLow;

        if (clipToPlay != null)
        {
            buttonAudio.PlayOneShot(clipToPlay);
        }
    }

    void CheckInput()
    {
        // The key sound plays on any of the five keys, even with no note in range. Only one key is
        // judged per frame, with Space first, then Up, Down, Left and Right.
        if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.RightArrow))
        {
            PlayButtonSFX(); 

            if (Input.GetKeyDown(KeyCode.Space)) Judge(KeyCode.Space);
            else if (Input.GetKeyDown(KeyCode.UpArrow)) Judge(KeyCode.UpArrow);
            else if (Input.GetKeyDown(KeyCode.DownArrow)) Judge(KeyCode.DownArrow);
            else if (Input.GetKeyDown(KeyCode.LeftArrow)) Judge(KeyCode.LeftArrow);
            else if (Input.GetKeyDown(KeyCode.RightArrow)) Judge(KeyCode.RightArrow);
        }
    }

    void Judge(KeyCode key)
    {
        Note target = null;
        float closest = float.MaxValue;
        float lineAdjustedX = judgeLine.anchoredPosition.x + judgeOffset;

        List<Note> activeNotes = GetActiveNotes();
        for (int i = 0; i < activeNotes.Count; i++)
        {
            Note n = activeNotes[i];
            if (n == null || n.IsJudged) continue;

            // Picks the unjudged note nearest the offset line within inputBufferPx. On a tie, the
            // earlier note in the list is kept.
            float d = Mathf.Abs(n.GetComponent<RectTransform>().anchoredPosition.x - lineAdjustedX);
            if (d <= inputBufferPx && d < closest)
            {
                closest = d;
                target = n;
            }
        }

        // A matching key scores a perfect. A wrong key with a note in range counts a miss against
        // that nearest note.
        if (target != null && CheckKeyMatch(key, target.gameObject.name))
        {
            ProcessPerfect(target);
        }
        else if (target != null)
        {
            target.PlayMissEffect(); 
            ProcessMiss();
        }
    }

    void AutoPlayLogic()
    {
        if (!activeRowArea) return;
        float lineAdjustedX = judgeLine.anchoredPosition.x + judgeOffset;

        List<Note> activeNotes = GetActiveNotes();
        for (int i = 0; i < activeNotes.Count; i++)
        {
            Note n = activeNotes[i];
            if (n == null || n.IsJudged) continue;

            float xPos = n.GetComponent<RectTransform>().anchoredPosition.x;
            // Every unjudged note within 10 px of the offset line is scored as a perfect in the
            // same pass.
            if (Mathf.Abs(xPos - lineAdjustedX) < 10f)
            {
                PlayButtonSFX(); 
                if (testSceneController != null) testSceneController.PlayActionAnim();
                ProcessPerfect(n);
            }
        }
    }

    public void ProcessPerfect(Note note)
    {
        note.PlaySuccessEffect();
        totalNotesCount++;
        perfectCount++;
        comboCount++;

        // Uses the combo after the increment, so the first hit gives 1.01 and 101 points with the
        // defaults.
        float m = 1.0f + (comboCount * bonusPerCombo);
        totalScore += (int)(100 * m);
        UpdateBonusText(m);

        // Charge is checked before tension rises. A hit that brings tension up to 100 adds no
        // charge; only later hits do.
        if (tension >= 100f) IncreaseCharge(chargeIncreaseAmount);

        tension = Mathf.Min(tension + tensionIncreaseAmount, 100f);

        ChangeLife(successRecover);
        UpdateUI("PERFECT!", Color.cyan);

        if (comboDisplay != null) comboDisplay.UpdateComboText(comboCount);
    }

    public void ProcessMiss()
    {
        totalNotesCount++;
        // A miss resets the combo, and the bonus text returns to x1.00 at the end.
        comboCount = 0; 

        tension = Mathf.Max(tension - tensionDecreaseAmount, 0f);
        currentCharge = Mathf.Max(currentCharge - chargeDecreaseAmount, 0f);
        if (chargeSlider) chargeSlider.value = currentCharge;

        ChangeLife(-missDamage); 
        UpdateUI("MISS...", Color.red);

        if (comboDisplay != null) comboDisplay.UpdateComboText(comboCount);
        UpdateBonusText(1.0f);
    }

    void OnRowLoop()
    {
        if (!activeRowArea) return;

        // When the line wraps, every note left unjudged in the old row counts as a miss. The
        // spawner is then asked to advance to the next row.
        List<Note> activeNotes = GetActiveNotes();
        for (int i = 0; i < activeNotes.Count; i++)
        {
            Note n = activeNotes[i];
            if (n != null && !n.IsJudged)
            {
                n.PlayMissEffect(); 
                ProcessMiss();
            }
        }

        NoteSpawner spawner = FindObjectOfType<NoteSpawner>();
        if (spawner != null) spawner.AdvanceRow();
    }

    void UpdateGaugeVisuals()
    {
        if (tensionFillImage != null)
        {
            if (tension >= 100f)
            {
                // Example: at 0.5 cycles per second and Time.time 3.2, the hue is 1.6 % 1 = 0.6.
                float hue = (Time.time * tensionMaxSpeed) % 1.0f;
                tensionFillImage.color = Color.HSVToRGB(hue, 0.3f, 1f); 
            }
            else if (tension >= 66f)
            {
                tensionFillImage.color = tensionColorHigh;
            }
            else if (tension >= 33f)
            {
                tensionFillImage.color = tensionColorMid;
            }
            else
            {
                tensionFillImage.color = tensionColorLow;
            }
        }

        if (chargeFillImage != null)
        {
            // PingPong over 0.3 plus 0.85 yields 0.85..1.15. Multiplying the colour scales all
            // four channels, alpha included.
            float alpha = Mathf.PingPong(Time.time * chargeFlashSpeed, 0.3f) + 0.85f;
            chargeFillImage.color = chargeGoldColor * alpha;
        }
    }

    void IncreaseCharge(float amount)
    {
        // After every reward pattern has played, charge no longer changes on hits.
        if (movieCount >= rewardPatterns.Length) return;

        currentCharge += amount;
        if (chargeSlider) chargeSlider.value = currentCharge;

        // Any charge above the maximum is discarded by the reset below.
        if (currentCharge >= maxCharge)
        {
            totalScore += chargeMaxBonusScore;
            // Both gauges are zeroed, so tension must reach 100 again before charge can grow.
            ResetGaugesForMovie();
            ChargeMaxEffectController chargeMaxEffect = FindObjectOfType<ChargeMaxEffectController>();
            if (chargeMaxEffect != null) chargeMaxEffect.PlayEffect();
            PlayRewardCutIn();
        }
    }

    void ResetGaugesForMovie()
    {
        tension = 0f;
        currentCharge = 0f;
        if (chargeSlider) chargeSlider.value = 0f;
        if (tensionBar) tensionBar.SetTension(0f); 
    }

    void PlayRewardCutIn()
    {
        // A null slot plays nothing and leaves movieCount unchanged.
        if (movieCount >= rewardPatterns.Length || rewardPatterns[movieCount] == null) return;
        StartCoroutine(PlayVideoCutInSequence(rewardPatterns[movieCount++]));
    }

    // ★ 動画カットインと音声再生のシーケンス（カクつき軽減・音ズレ防止） ★
    IEnumerator PlayVideoCutInSequence(CutInPattern pattern)
    {
        // Set before any waiting, so Update cannot open the result screen mid cut-in.
        isCutInPlaying = true;

        if (testSceneController != null)
            testSceneController.SetLoopSEEnabled(false);

        if (cutInVideoPlayer != null && pattern.videoClip != null)
        {
            // クリップをセットし、事前にデコードを開始
            cutInVideoPlayer.clip = pattern.videoClip;

            // まだPrepareされていない場合のみ、非同期で待機を行い描画を止めない
            if (!cutInVideoPlayer.isPrepared)
            {
                // Assigning a different clip clears the prepared state, so preparation is repeated
                // and polled once per frame.
                cutInVideoPlayer.Prepare();
                while (!cutInVideoPlayer.isPrepared)
                {
                    yield return null;
                }
            }

            // デコード完了後にキャンバスを表示（これで再生開始時のカクつきが解消される）
            if (cutInCanvas) cutInCanvas.SetActive(true);

            // 動画再生開始
            cutInVideoPlayer.Play();

            // --- 音声再生・連動 ---
            if (pattern.targetAudioSource != null && pattern.voiceClip != null)
            {
                // 効果音と音声が重ならないよう、PlayOneShot で確実に再生
                pattern.targetAudioSource.PlayOneShot(pattern.voiceClip);
            }

            // 再生尺の取得
            float duration = (float)pattern.videoClip.length;
            if (duration <= 0f) duration = 2.5f; // 尺が取れない場合の保険

            // WaitForSeconds uses scaled time, so the cut-in lasts longer while timeScale is below
            // 1.
            yield return new WaitForSeconds(duration);

            cutInVideoPlayer.Stop();
            cutInVideoPlayer.clip = null; // メモリ開放
        }
        else
        {
            // 動画なしの場合のフォールバック挙動
            if (cutInCanvas) cutInCanvas.SetActive(true);

            if (pattern.targetAudioSource != null && pattern.voiceClip != null)
            {
                pattern.targetAudioSource.PlayOneShot(pattern.voiceClip);
            }

            // The no-video fallback uses the same 2.5 s as the zero-length video case.
            yield return new WaitForSeconds(2.5f);
        }

        if (cutInCanvas) cutInCanvas.SetActive(false);

        if (testSceneController != null)
            testSceneController.SetLoopSEEnabled(true);

        isCutInPlaying = false;
    }

    void CheckPassedNotes()
    {
        if (!activeRowArea) return;
        List<Note> activeNotes = GetActiveNotes();
        for (int i = 0; i < activeNotes.Count; i++)
        {
            Note n = activeNotes[i];
            if (n == null || n.IsJudged) continue;

            float lineAdjustedX = judgeLine.anchoredPosition.x + judgeOffset;
            float xPos = n.GetComponent<RectTransform>().anchoredPosition.x;
            // Example: line at 300, offset 0, threshold 80. A note at x 219 is missed; a note at
            // 220 is not yet missed.
            if (xPos < (lineAdjustedX - autoMissThreshold))
            {
                n.PlayMissEffect();
                ProcessMiss();
            }
        }
    }

    IEnumerator ShowResultSequence()
    {
        // Guards against a second start; once isCleared is set, Update also stops calling it.
        if (isCleared) yield break;
        isCleared = true;

        if (bgmAudioSource) bgmAudioSource.Stop();

        // Score and rank are saved before cleanup, and before the animation so leaving early still
        // keeps them.
        if (SaveManager.instance != null)
        {
            string finalRank = CalculateRankString();
            SaveManager.instance.UpdateScore(currentStageIndex, (int)totalScore, finalRank);
        }

        // Clearing the music clip here is harmless because Update returns early once isCleared is
        // set.
        CleanupResources();

        resultPanel.SetActive(true);
        if (scoreRollSFX) scoreRollSFX.Play();

        float t = 0f; 
        // Rolls the shown score from 0 to the total over 3 seconds of scaled time, then shows the
        // exact total.
        while (t < 3.0f)
        {
            t += Time.deltaTime;
            resultScoreText.text = ((int)Mathf.Lerp(0, totalScore, t / 3.0f)).ToString("N0");
            yield return null;
        }
        resultScoreText.text = totalScore.ToString("N0");

        // Example: 90 perfects out of 100 judged notes gives 90.00%, rank A with the default
        // thresholds. With no judged notes, accuracy is 0 and rank D.
        float acc = (totalNotesCount > 0) ? ((float)perfectCount / totalNotesCount) * 100f : 0f;
        string finalRankStr = CalculateRankString();

        resultRankText.text = finalRankStr;
        resultRankText.color = GetColorByRank(finalRankStr);

        if (rankStampSFX) rankStampSFX.Play();
        // The glitter runs as long as isCleared stays true, which it does until the scene changes.
        if (finalRankStr == "S") StartCoroutine(SRankGlitterEffect());

        resultAccuracyText.text = "Accuracy: " + acc.ToString("F2") + "%";
    }

    string CalculateRankString()
    {
        float acc = (totalNotesCount > 0) ? ((float)perfectCount / totalNotesCount) * 100f : 0f;
        if (acc >= rankS) return "S";
        if (acc >= rankA) return "A";
        if (acc >= rankB) return "B";
        if (acc >= rankC) return "C";
        return "D";
    }

    /// <summary>
    /// Any string other than S, A, B or C maps to colorD.
    /// </summary>
    Color GetColorByRank(string r) => r == "S" ? colorS : (r == "A" ? colorA : (r == "B" ? colorB : (r == "C" ? colorC : colorD)));

    void ChangeLife(float amount) 
    {
        // Life is frozen once the stage has ended.
        if (isGameOver || isCleared) return;
        currentLife = Mathf.Clamp(currentLife + amount, 0f, maxLife);
        if (lifeSlider) lifeSlider.value = currentLife;
        // With the defaults, 10 misses in a row with no hits between them bring 100 life to 0.
        if (currentLife <= 0f) TriggerGameOver();
    }

    void TriggerGameOver()
    {
        isGameOver = true;
        if (bgmAudioSource) bgmAudioSource.Stop();
        gameOverPanel?.SetActive(true);
        CleanupResources();
    }

    IEnumerator SRankGlitterEffect()
    {
        while (isCleared)
        {
            resultRankText.color = Color.Lerp(colorS, Color.white, Mathf.PingPong(Time.time * 4f, 1f));
            yield return null;
        }
    }

    public void RestartGame()
    {
        CleanupResources();
        Time.timeScale = 1f;
        // Reloads the current scene by name, so all state starts over from Start.
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    public void BackToWaitingRoom()
    {
        CleanupResources();
        Time.timeScale = 1f;
        // Example: index 2 loads "Stage3WaitingRoom".
        int stageNumber = currentStageIndex + 1;
        SceneManager.LoadScene("Stage" + stageNumber + "WaitingRoom");
    }

    // ★ メモリ解放メソッド（シーン移動時にVideoPlayerを確実に停止させる）★
    void CleanupResources()
    {
        if (cutInVideoPlayer != null)
        {
            cutInVideoPlayer.Stop();
            cutInVideoPlayer.clip = null;
            if (cutInVideoRawImage != null) cutInVideoRawImage.texture = null;
        }

        if (bgmAudioSource != null)
        {
            bgmAudioSource.Stop();
            bgmAudioSource.clip = null;
        }

        // Runs on every exit path, including OnDestroy, so it may run more than once per stage.
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    void OnDestroy()
    {
        CleanupResources();
    }

    public void OnStealthToggled(bool isOn)
    {
        if (stealthTargetCanvasGroup != null)
        {
            // Only alpha changes; interaction and raycast settings of the group stay as they are.
            stealthTargetCanvasGroup.alpha = isOn ? 0f : 1f;
        }
    }

    void UpdateBonusText(float m) 
    { 
        if (bonusText) bonusText.text = "Bonus x" + m.ToString("F2"); 
    }

    void UpdateUI(string msg, Color col)
    {
        if (judgeText)
        {
            if (judgeLine) judgeText.rectTransform.anchoredPosition = new Vector2(judgeLine.anchoredPosition.x + textOffsetX, textOffsetY);

            judgeText.text = msg;
            judgeText.color = col;
            judgeText.gameObject.SetActive(true); 

            // Cancelling first restarts the 0.4 s timer, so the text stays visible through rapid
            // judgments.
            CancelInvoke("HideJudgeText");
            Invoke("HideJudgeText", 0.4f);
        }

        if (tensionBar != null)
        {
            tensionBar.SetTension(TensionPercentage);
        }
    }

    void HideJudgeText()
    {
        judgeText.gameObject.SetActive(false);
    }

    bool CheckKeyMatch(KeyCode key, string noteName)
    {
        // Space matches notes whose name contains "Space" or lacks "Note_". The arrow keys need
        // their direction as a case-sensitive substring, as in "Note_Up".
        if (key == KeyCode.Space) return noteName.Contains("Space") || !noteName.Contains("Note_");
        if (key == KeyCode.UpArrow) return noteName.Contains("Up");
        if (key == KeyCode.DownArrow) return noteName.Contains("Down");
        if (key == KeyCode.LeftArrow) return noteName.Contains("Left");
        if (key == KeyCode.RightArrow) return noteName.Contains("Right");
        return false;
    }
}

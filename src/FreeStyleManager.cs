/*
 * Runs a free-play screen where keyboard keys or generated buttons start per-key PNG frame
 * animations or video clip lists with sound, across switchable difficulty categories. Update polls
 * the arrow keys and every key of the current category and hands hits to TriggerAnimationAndSound.
 * It then advances PNG frames and applies a noise-based shake to the display target. activeKeyItem
 * is the shared state: TriggerAnimationAndSound sets it, UpdateAnimations and OnVideoEndReached
 * read it, and StopCurrentAnimation clears it. A 16-slot sequencer replays assigned keys in order
 * on a coroutine, and its layout can be saved to or loaded from PlayerPrefs as JSON.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using TMPro;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.Video;

public class FreeStyleManager : MonoBehaviour
{
    /// <summary>
    /// targetImage shows PNG frames and targetRawImage shows video, and TriggerAnimationAndSound
    /// activates one while hiding the other. The shake moves targetImage's RectTransform when it is
    /// assigned, and targetRawImage's only otherwise.
    /// </summary>
    [Header("表示先UI")]
    public Image targetImage;
    public RawImage targetRawImage;

    [Header("画面フレーム設定")]
    [Tooltip("画面フレームを表示するUI Image")]
    public Image frameImage;
    [Tooltip("画面フレームの表示/非表示を切り替えるトグル")]
    public Toggle frameToggle;

    [Header("背景パネル（難易度で色を変更する対象）")]
    [Tooltip("難易度に応じて色が変化するパネルのImageコンポーネント")]
    public Image targetPanelImage;

    [Header("難易度切り替え用UI (独立要素)")]
    public Button upButton;
    public Button downButton;
    public TextMeshProUGUI difficultyText;

    [Header("フレームレート切り替えUI")]
    [Tooltip("ONの時のみPNGアニメーションを24fpsに変更するトグル")]
    public Toggle speedBoostToggle;
    [Tooltip("トグルON時のフレームレート")]
    public float boostedFrameRate = 24f;

    [Header("タイトル画面遷移")]
    public Button returnToTitleButton;
    public string titleSceneName = "TitleScene";

    [Header("シーケンサーUI設定")]
    public Transform sequencerContainer; // スロットを配置する親コンテナ (Grid Layout Group付き)
    public SequencerSlotUI slotPrefab;    // 1行分のスロットプレハブ
    public Button playSequenceButton;
    public Button stopSequenceButton;
    public Button saveSequenceButton;
    public Button loadSequenceButton;
    [Tooltip("シーケンサー再生中のPlay Sequence Buttonの強調色（青など）")]
    public Color playingSequenceButtonColor = new Color(0.0f, 0.5f, 1.0f, 1.0f);
    public TMP_Dropdown sequenceSlotDropdown; // 保存スロット選択

    [Header("動画再生用コンポーネント")]
    public VideoPlayer videoPlayer;

    [Header("音声再生")]
    public AudioSource audioSource;
    public Slider seVolumeSlider;

    [Header("手振れ（画面揺れ）機能")]
    public bool isCameraShakeEnabled = true;
    /// <summary>
    /// positionIntensity is the peak offset on each axis in local units, and rotationIntensity is
    /// the peak Z angle in degrees. The speeds scale Time.time before noise or sine is sampled, so
    /// larger values shake faster.
    /// </summary>
    public float positionIntensity = 10f;
    public float positionSpeed = 5f;
    [Range(1.0f, 2.0f)]
    public float maxScalePercent = 1.05f;
    public float scaleSpeed = 3f;
    public float rotationIntensity = 2f;
    public float rotationSpeed = 2f;

    [Header("UI自動生成・コンテナ設定")]
    public Transform leftContainer;
    public Transform rightContainer;
    public FreestyleButton buttonPrefab;

    [Header("難易度別カテゴリーリスト (Normal / Hard / VeryHard)")]
    public List<DifficultyCategory> difficultyCategories = new List<DifficultyCategory>();

    /// <summary>
    /// Index into difficultyCategories. ChangeDifficulty clamps it to the list, and
    /// GetCategoryByIndex returns null if it ever falls outside.
    /// </summary>
    private int currentDifficultyIndex = 0;
    /// <summary>
    /// The one item currently animating or playing video, shared by Update, UpdateAnimations,
    /// OnVideoEndReached and the sequencer. It is null when nothing is active.
    /// </summary>
    private KeyAnimationItem activeKeyItem = null;
    
    private List<SequencerSlotUI> sequencerSlots = new List<SequencerSlotUI>();
    /// <summary>
    /// Handle of the running SequenceRoutine so that StopSequence can halt it. It is not cleared
    /// when the routine ends on its own.
    /// </summary>
    private Coroutine sequenceCoroutine;
    private Image playSequenceButtonImage;
    /// <summary>
    /// The Play button's own colour, captured in Start, so that the playing highlight can be
    /// undone.
    /// </summary>
    private Color originalPlayButtonColor = Color.white;

    // 手振れ対象となる表示先ターゲットのRectTransform
    private RectTransform targetRectTransform;
    /// <summary>
    /// Rest pose of the shake target, captured once in Start. Every shake frame is built as an
    /// offset from these values, so the motion never drifts.
    /// </summary>
    private Vector3 initialPosition;
    private Vector3 initialScale;
    private Quaternion initialRotation;

    /// <summary>
    /// KeyCodeから表示用の文字列を取得するヘルパー関数。
    /// 記号等は英語表記(,など)に変換し、数字やテンキーからプレフィックスを除去する。
    /// </summary>
    public static string GetKeyDisplayName(KeyCode key)
    {
        // Symbol keys are mapped first because their enum names, such as Comma, would otherwise be
        // shown as words.
        switch (key)
        {
            case KeyCode.Comma: return ",";
            case KeyCode.Period: return ".";
            case KeyCode.Slash: return "/";
            case KeyCode.Colon: return ":";
            case KeyCode.Semicolon: return ";";
            case KeyCode.At: return "@";
            case KeyCode.LeftBracket: return "[";
            case KeyCode.RightBracket: return "]";
            case KeyCode.Minus: return "-";
            case KeyCode.BackQuote: return "`";
            case KeyCode.Backslash: return "\\";
            case KeyCode.Plus: return "+";
        }

        // 上記以外はPascalCaseの文字列をUnityのKeyCode.ToString()で自動変換しつつ処理
        string raw = key.ToString();
        
        // アルファベット "Alpha1" -> "1"
        if (raw.StartsWith("Alpha")) return raw.Replace("Alpha", "");
        
        // テンキー "Keypad1" -> "1" (必要に応じて)
        if (raw.StartsWith("Keypad")) return raw.Replace("Keypad", "");

        // Any other key is returned as its enum name, so KeyCode.Space gives "Space". The prefix
        // stripping above also turns KeyCode.KeypadEnter into "Enter", not only the digit keys.
        return raw;
    }

    /// <summary>
    /// Each optional reference is wired only when it is assigned, so any UI element may be left
    /// empty in the Inspector. The build calls at the end run after the listeners exist, and
    /// UpdateDifficultyUI follows RebuildUI so the title and panel colour match the category whose
    /// buttons were just built.
    /// </summary>
    void Start()
    {
        // 手振れ用ターゲットRectTransformの取得
        if (targetImage != null) targetRectTransform = targetImage.rectTransform;
        else if (targetRawImage != null) targetRectTransform = targetRawImage.rectTransform;

        if (targetRectTransform != null)
        {
            // Captured before any shake runs, because UpdateCameraShake rebuilds the pose from
            // these values every frame.
            initialPosition = targetRectTransform.localPosition;
            initialScale = targetRectTransform.localScale;
            initialRotation = targetRectTransform.localRotation;
        }

        // 画面フレームトグルのリスナー設定
        if (frameToggle != null)
        {
            frameToggle.onValueChanged.AddListener(SetFrameActive);
            // Applies the toggle's starting state now, since AddListener does not fire for the
            // value the toggle already has.
            SetFrameActive(frameToggle.isOn);
        }

        // PLAYボタンのImage取得
        if (playSequenceButton != null)
        {
            playSequenceButtonImage = playSequenceButton.GetComponent<Image>();
            if (playSequenceButtonImage != null)
            {
                originalPlayButtonColor = playSequenceButtonImage.color;
            }
        }

        // SEスライダーの初期化
        if (seVolumeSlider != null && audioSource != null)
        {
            seVolumeSlider.minValue = 0f;
            seVolumeSlider.maxValue = 1f;
            // The slider's 0 to 1 range matches AudioSource.volume. Setting the value before
            // AddListener keeps this initial sync from calling SetSEVolume.
            seVolumeSlider.value = audioSource.volume;
            seVolumeSlider.onValueChanged.AddListener(SetSEVolume);
        }

        // VideoPlayerのループ無効化と終了コールバック登録 (キューのポインタ進行用)
        if (videoPlayer != null)
        {
            // Looping is turned off so that loopPointReached fires at the end of each clip, which
            // lets OnVideoEndReached move on to the next clip in the item's list.
            videoPlayer.isLooping = false;
            videoPlayer.loopPointReached += OnVideoEndReached;
        }

        if (upButton != null) upButton.onClick.AddListener(OnClickUpButton);
        if (downButton != null) downButton.onClick.AddListener(OnClickDownButton);
        if (returnToTitleButton != null) returnToTitleButton.onClick.AddListener(OnReturnToTitle);

        // シーケンサー系ボタン
        if (playSequenceButton != null) playSequenceButton.onClick.AddListener(PlaySequence);
        if (stopSequenceButton != null) stopSequenceButton.onClick.AddListener(StopSequence);
        if (saveSequenceButton != null) saveSequenceButton.onClick.AddListener(SaveSequence);
        if (loadSequenceButton != null) loadSequenceButton.onClick.AddListener(LoadSequence);

        InitializeSequencerUI();
        RebuildUI();
        UpdateDifficultyUI();
    }

    /// <summary>
    /// Arrow keys change the difficulty before the key scan, so a key pressed in the same frame is
    /// matched against the new category. If several item keys go down in one frame, each one
    /// triggers in list order and the last one stays active.
    /// </summary>
    void Update()
    {
        // キーボード十字キーによる難易度切り替え
        if (Input.GetKeyDown(KeyCode.UpArrow)) OnClickUpButton();
        else if (Input.GetKeyDown(KeyCode.DownArrow)) OnClickDownButton();

        // キーが押下されたか検知
        DifficultyCategory currentCat = GetCurrentCategory();
        if (currentCat != null)
        {
            foreach (var item in currentCat.keyItems)
            {
                if (item.key != KeyCode.None && Input.GetKeyDown(item.key))
                {
                    // UIボタンが制御している場合は、そのUIボタン側で管理しているselectedVideoIndexを優先、なければKeyCode側のselectedVideoIndexを利用
                    int startIndex = item.linkedUiButton != null ? item.linkedUiButton.GetSelectedVideoIndex() : item.selectedVideoIndex;
                    TriggerAnimationAndSound(item, startIndex);
                }
            }
        }

        // アニメーションのフレーム更新処理
        UpdateAnimations();

        // 手振れ（画面揺れ）の波計算
        UpdateCameraShake();
    }

    /// <summary>
    /// 画面フレーム（Image）の表示/非表示を切り替えます。
    /// </summary>
    /// <param name="isActive">表示するかどうか</param>
    public void SetFrameActive(bool isActive)
    {
        if (frameImage != null)
        {
            frameImage.gameObject.SetActive(isActive);
        }
    }

    #region シーケンサー
    // --- シーケンサー（16スロット） ---

    void InitializeSequencerUI()
    {
        // Without a container or a prefab the slot list stays empty, and the other sequencer
        // methods then have no slots to work on because they are bounded by sequencerSlots.Count.
        if (sequencerContainer == null || slotPrefab == null) return;

        ClearContainer(sequencerContainer);
        sequencerSlots.Clear();

        // 16スロット生成
        for (int i = 0; i < 16; i++)
        {
            SequencerSlotUI slot = Instantiate(slotPrefab, sequencerContainer);
            // isArrow is false only for indices 7 and 15, the last slot of each group of eight.
            // Every other slot gets true.
            bool isArrow = ((i % 8) != 7);
            slot.Setup(this, i, isArrow);
            sequencerSlots.Add(slot);
        }
    }

    /// <summary>
    /// 選択したスロットに、指定したキー、難易度、動画番号を登録します。
    /// </summary>
    /// <param name="slotIndex">登録先のスロット番号(0~15)</param>
    /// <param name="key">登録するキー</param>
    /// <param name="difficultyIndex">紐付ける元の難易度インデックス</param>
    public void AssignKeyToSequencerSlot(int slotIndex, KeyCode key, int difficultyIndex)
    {
        // Out-of-range slot indices are ignored. The category comes from difficultyIndex, not from
        // the current difficulty, so a slot can hold a key from any category.
        if (slotIndex < 0 || slotIndex >= sequencerSlots.Count) return;

        DifficultyCategory cat = GetCategoryByIndex(difficultyIndex);
        if (cat == null) return;

        // Items are matched by key, and a key that is absent from that category leaves the slot
        // unchanged. When keys are duplicated, Find returns the first match.
        KeyAnimationItem item = cat.keyItems.Find(x => x.key == key);
        if (item != null)
        {
            // サムネイル画像の取得 (保存された詳細な情報を優先し、なければ初期フレームを使用)
            Sprite thumb = item.thumbnailSprite;
            if (thumb == null)
            {
                if (item.animationFrames != null && item.animationFrames.Length > 0)
                    thumb = item.animationFrames[0];
            }

            // 動画数の取得 (VideoClipItem数のみ動画扱い。1つだけでも動画として扱う)
            int clipCount = item.videoItems != null ? item.videoItems.Count : 0;

            // ユーザーが事前にUI上で選択した動画番号を取得 (UIボタン側の状態を優先し、なければKeyCode側に保持した値を指定)
            int selectedIdx = item.linkedUiButton != null ? item.linkedUiButton.GetSelectedVideoIndex() : item.selectedVideoIndex;

            // The slot stores the key and difficulty rather than the item itself, so the item is
            // looked up again each time the sequence plays.
            sequencerSlots[slotIndex].SetData(thumb, key, difficultyIndex, clipCount, selectedIdx);
        }
    }

    /// <summary>
    /// 割り当て済みのスロットを順次再生するコルーチンを開始します。
    /// </summary>
    public void PlaySequence()
    {
        // Stopping first cancels any earlier routine and clears the active animation, so two
        // routines never drive activeKeyItem at once.
        StopSequence(); // 重複再生防止
        SetPlaySequenceButtonState(true);
        sequenceCoroutine = StartCoroutine(SequenceRoutine());
    }

    /// <summary>
    /// コルーチンによるシーケンサー順次再生を強制停止します。
    /// </summary>
    public void StopSequence()
    {
        if (sequenceCoroutine != null)
        {
            StopCoroutine(sequenceCoroutine);
            sequenceCoroutine = null;
        }
        SetPlaySequenceButtonState(false);
        // StopCurrentAnimation also halts anything started by a key press, not only what the
        // sequence started.
        StopCurrentAnimation();
    }

    /// <summary>
    /// Play Sequenceボタンの強調色を制御します。引数 true で強調、false で元に戻します。
    /// </summary>
    private void SetPlaySequenceButtonState(bool isPlaying)
    {
        if (playSequenceButtonImage != null)
        {
            playSequenceButtonImage.color = isPlaying ? playingSequenceButtonColor : originalPlayButtonColor;
        }
    }

    /// <summary>
    /// シーケンサーを順次再生するコルーチン本体。
    /// 再生できるスロットが1つもなくなった時点で再生を終了します。
    /// </summary>
    IEnumerator SequenceRoutine()
    {
        // Each pass walks every slot in order. The outer loop repeats passes while at least one
        // slot resolved, so a sequence with any valid slot keeps cycling until StopSequence is
        // called. Example: slots 0 and 5 with durations 1 and 2 play slot 0 for 1 s, then slot 5
        // for 2 s, then slot 0 again.
        bool hasValidKey;
        do
        {
            hasValidKey = false;
            for (int i = 0; i < sequencerSlots.Count; i++)
            {
                SequencerSlotUI slot = sequencerSlots[i];
                if (slot.assignedKey != KeyCode.None)
                {
                    DifficultyCategory cat = GetCategoryByIndex(slot.assignedDifficultyIndex);
                    if (cat != null)
                    {
                        KeyAnimationItem item = cat.keyItems.Find(x => x.key == slot.assignedKey);
                        if (item != null)
                        {
                            hasValidKey = true;

                            // スロット割り当て時の動画番号を強制指定して再生開始
                            TriggerAnimationAndSound(item, slot.GetVideoStartIndex());

                            // スロットごとに設定された持続時間待機
                            // The wait uses the slot's own duration, so a slot's clip is cut off
                            // at that time whether or not it has finished. A slot whose key no
                            // longer resolves is skipped without any wait.
                            yield return new WaitForSeconds(slot.GetDuration());
                        }
                    }
                }
            }
        } while (hasValidKey);

        // 全スロットが空だった場合は終了する。
        yield return null;
        // This is reached only when a full pass found no playable slot. With nothing assigned,
        // that happens one frame after Play, and only the button colour is reset.
        SetPlaySequenceButtonState(false);
    }

    /// <summary>
    /// 編成中のシーケンサーリストを、ドロップダウンで選択した現在のスロット枠（メモリ）へ保存します。
    /// </summary>
    public void SaveSequence()
    {
        // Without a dropdown, slot 0 is used. The log shows the number plus one, so slot 0 appears
        // as 1.
        int slotId = sequenceSlotDropdown != null ? sequenceSlotDropdown.value : 0;

        SequenceSlotSaveData saveData = new SequenceSlotSaveData();
        // Every slot is written, with empty ones stored as KeyCode.None, so the saved list keeps
        // each slot's position.
        foreach (var slot in sequencerSlots)
        {
            saveData.items.Add(new SequenceItemData
            {
                key = slot.assignedKey,
                difficultyIndex = slot.assignedDifficultyIndex,
                duration = slot.GetDuration(),
                videoStartIndex = slot.GetVideoStartIndex()
            });
        }

        string json = JsonUtility.ToJson(saveData);
        // Each dropdown value has its own PlayerPrefs key, and saving overwrites whatever that key
        // held. PlayerPrefs.Save writes the data out at once.
        PlayerPrefs.SetString("SavedSequenceSlot_" + slotId, json);
        PlayerPrefs.Save();
        
        Debug.Log($"シーケンスをスロット {slotId + 1} に保存しました。");
    }

    /// <summary>
    /// ドロップダウンで選択した保存スロットから編成情報を読み込み、シーケンサーUIへ反映します。
    /// </summary>
    public void LoadSequence()
    {
        int slotId = sequenceSlotDropdown != null ? sequenceSlotDropdown.value : 0;
        string slotKey = "SavedSequenceSlot_" + slotId;

        // A slot that has never been saved leaves the sequencer untouched.
        if (!PlayerPrefs.HasKey(slotKey)) return;
        string json = PlayerPrefs.GetString(slotKey);
        
        SequenceSlotSaveData saveData = JsonUtility.FromJson<SequenceSlotSaveData>(json);
        if (saveData == null || saveData.items == null) return;

        // Only indices present in both lists are updated. Extra saved entries are ignored, and
        // slots beyond the saved count keep their current contents.
        for (int i = 0; i < sequencerSlots.Count && i < saveData.items.Count; i++)
        {
            SequenceItemData itemData = saveData.items[i];
            if (itemData.key != KeyCode.None)
            {
                // A saved key whose category or item no longer exists is still restored, with no
                // thumbnail and a clip count of 0.
                DifficultyCategory cat = GetCategoryByIndex(itemData.difficultyIndex);
                KeyAnimationItem item = cat?.keyItems.Find(x => x.key == itemData.key);
                
                int clipCount = item != null && item.videoItems != null ? item.videoItems.Count : 0;
                Sprite thumb = item != null ? item.thumbnailSprite : null;
                if (thumb == null && item?.animationFrames != null && item.animationFrames.Length > 0)
                {
                    thumb = item.animationFrames[0];
                }

                sequencerSlots[i].SetData(thumb, itemData.key, itemData.difficultyIndex, clipCount, itemData.videoStartIndex);
                sequencerSlots[i].SetDuration(itemData.duration);
            }
            else
            {
                sequencerSlots[i].ClearSlot();
            }
        }
        Debug.Log($"シーケンスをスロット {slotId + 1} から読み込みました。");
    }
    #endregion

    #region 難易度切り替え・UI formulation
    /// <summary>
    /// UpArrow ボタン（数字を上げる）
    /// </summary>
    public void OnClickUpButton()
    {
        ChangeDifficulty(currentDifficultyIndex + 1);
    }

    /// <summary>
    /// DownArrow ボタン（数字を下げる）
    /// </summary>
    public void OnClickDownButton()
    {
        ChangeDifficulty(currentDifficultyIndex - 1);
    }

    /// <summary>
    /// The index is clamped rather than wrapped, so Up on the last category and Down on the first
    /// do nothing, and an unchanged index also skips the rebuild. Example: with three categories,
    /// ChangeDifficulty(5) moves to index 2.
    /// </summary>
    public void ChangeDifficulty(int newIndex)
    {
        if (difficultyCategories == null || difficultyCategories.Count == 0) return;

        int clampedIndex = Mathf.Clamp(newIndex, 0, difficultyCategories.Count - 1);
        if (clampedIndex != currentDifficultyIndex)
        {
            // 切り替え前のアクティブキーを記録しておく
            KeyCode previousActiveKey = activeKeyItem != null ? activeKeyItem.key : KeyCode.None;

            currentDifficultyIndex = clampedIndex;
            StopCurrentAnimation();
            // RebuildUI runs before the retrigger so that the new category's items hold fresh
            // linkedUiButton references. The start index and the highlight are both taken from
            // those buttons.
            RebuildUI();
            UpdateDifficultyUI();

            // 難易度切り替え後、前回動作中のキーが新しい難易度に存在すればそれに書き替えてアクティブにする
            if (previousActiveKey != KeyCode.None)
            {
                var newCat = GetCurrentCategory();
                if (newCat != null)
                {
                    KeyAnimationItem matchingNewItem = newCat.keyItems.Find(x => x.key == previousActiveKey);
                    if (matchingNewItem != null)
                    {
                        int startIndex = matchingNewItem.linkedUiButton != null ? matchingNewItem.linkedUiButton.GetSelectedVideoIndex() : matchingNewItem.selectedVideoIndex;
                        TriggerAnimationAndSound(matchingNewItem, startIndex);
                    }
                }
            }
        }
    }

    private void UpdateDifficultyUI()
    {
        DifficultyCategory currentCat = GetCurrentCategory();
        if (currentCat == null) return;

        if (difficultyText != null)
        {
            difficultyText.text = currentCat.displayTitle;
            difficultyText.color = currentCat.textColor;
        }

        if (targetPanelImage != null)
        {
            targetPanelImage.color = currentCat.panelColor;
        }
    }

    // タイトル画面遷移
    public void OnReturnToTitle()
    {
        // An empty scene name leaves the current scene in place.
        if (!string.IsNullOrEmpty(titleSceneName))
        {
            SceneManager.LoadScene(titleSceneName);
        }
    }

    private void RebuildUI()
    {
        // Destroy is deferred to the end of the frame, so the old buttons remain briefly alongside
        // the new ones.
        ClearContainer(leftContainer);
        ClearContainer(rightContainer);

        DifficultyCategory currentCat = GetCurrentCategory();
        if (currentCat == null || buttonPrefab == null) return;

        for (int i = 0; i < currentCat.keyItems.Count; i++)
        {
            KeyAnimationItem item = currentCat.keyItems[i];
            if (item.key == KeyCode.None) continue; // キー未割り当てはスキップ

            // Placement uses the list index, counting skipped unassigned items. Indices 0 to 11 go
            // left and 12 onward go right, so item 14 lands on the right even if earlier items
            // were skipped.
            Transform targetContainer = (i < 12) ? leftContainer : rightContainer;
            // When the right container is missing, everything goes to the left one.
            if (targetContainer == null) targetContainer = leftContainer; // 予備

            FreestyleButton newButton = Instantiate(buttonPrefab, targetContainer);
            
            // DraggableButtonのセットアップ
            DraggableButton dragBtn = newButton.gameObject.GetComponent<DraggableButton>();
            // The component is added only when the prefab lacks it, so a prefab that already
            // carries one keeps its own.
            if (dragBtn == null)
            {
                dragBtn = newButton.gameObject.AddComponent<DraggableButton>();
            }
            dragBtn.key = item.key;
            dragBtn.difficultyIndex = currentDifficultyIndex;

            // サムネイル画像の取得 (thumbnailSpriteまたは初期静止フレーム)
            Sprite thumb = item.thumbnailSprite;
            if (thumb == null && item.animationFrames != null && item.animationFrames.Length > 0)
            {
                thumb = item.animationFrames[0];
            }

            // 動画クリップ数 (動画扱いは VideoClipItem のみ)
            int clipCount = item.videoItems != null ? item.videoItems.Count : 0;

            // The button starts from the item's stored selectedVideoIndex. Linking it back lets
            // the trigger paths prefer the button's live selection over the stored value.
            newButton.Setup(this, item.key, thumb, clipCount, item.selectedVideoIndex);
            item.linkedUiButton = newButton;
        }

        // リビルド時、現在選択されているKeyItemがあればUI側にも状態を反映させる
        if (activeKeyItem != null && activeKeyItem.linkedUiButton != null)
        {
            activeKeyItem.linkedUiButton.SetSelectedState(true);
        }
    }

    /// <summary>
    /// キーに対応するUIボタンのドロップダウンの選択番号が変更された時にKeyAnimationItemに記録する
    /// </summary>
    public void OnVideoDropdownChanged(KeyCode key, int selectedIndex)
    {
        // Only the current category is searched, which matches RebuildUI building buttons for that
        // category alone.
        DifficultyCategory currentCat = GetCurrentCategory();
        if (currentCat == null) return;
        KeyAnimationItem item = currentCat.keyItems.Find(x => x.key == key);
        if (item != null)
        {
            item.selectedVideoIndex = selectedIndex;
        }
    }

    private void ClearContainer(Transform container)
    {
        if (container == null) return;
        // Destroying children during this loop works because Destroy only marks them for removal
        // at the end of the frame.
        foreach (Transform child in container)
        {
            Destroy(child.gameObject);
        }
    }

    // UIボタンを単押し（クリック）した場合に再生をトリガーする
    public void OnButtonPressedByUI(KeyCode key)
    {
        DifficultyCategory currentCat = GetCurrentCategory();
        if (currentCat == null) return;

        KeyAnimationItem item = currentCat.keyItems.Find(x => x.key == key);
        if (item != null)
        {
            int startIndex = item.linkedUiButton != null ? item.linkedUiButton.GetSelectedVideoIndex() : item.selectedVideoIndex;
            TriggerAnimationAndSound(item, startIndex);
        }
    }

    // --- アニメーション・動画・音声の制御 ---

    /// <summary>
    /// 指定されたキーのアクションを開始する。
    /// </summary>
    /// <param name="startVideoIndex">指定する場合は、その開始動画番号から再生を開始する</param>
    private void TriggerAnimationAndSound(KeyAnimationItem item, int startVideoIndex = -1)
    {
        // アクティブなキーアイテムの更新とUIハイライト処理
        if (activeKeyItem != item)
        {
            // Switching items clears the old item's playing flag and clip index and moves the
            // button highlight. Retriggering the same item skips this and only restarts playback.
            if (activeKeyItem != null)
            {
                activeKeyItem.isPlaying = false;
                activeKeyItem.currentVideoIndex = -1;
                if (activeKeyItem.linkedUiButton != null)
                    activeKeyItem.linkedUiButton.SetSelectedState(false);
            }
            activeKeyItem = item;
            if (activeKeyItem.linkedUiButton != null)
                activeKeyItem.linkedUiButton.SetSelectedState(true);
        }

        // 優先順位1：動画クリップ (VideoClipItem) が存在する場合
        if (item.videoItems != null && item.videoItems.Count > 0 && videoPlayer != null)
        {
            // 動画モード時の表示先を切り替え (RawImage有効)
            if (targetImage != null) targetImage.gameObject.SetActive(false);
            if (targetRawImage != null) targetRawImage.gameObject.SetActive(true);

            // Clip items take this branch whenever a VideoPlayer exists, so their animationFrames
            // are never shown. isPlaying is set even if the chosen clip turns out to be null and
            // nothing starts.
            item.isPlaying = true;

            // キー連打時は頭に戻し、シーケンサー等で startVideoIndex が指定された場合はそこから再生
            if (startVideoIndex >= 0)
            {
                // The modulo wraps indices that are too large: a start index of 5 with 3 clips
                // starts at clip 2. Without a start index, a retrigger replays the current clip,
                // or clip 0 after a switch has reset it to -1.
                item.currentVideoIndex = startVideoIndex % item.videoItems.Count;
            }
            else if (item.currentVideoIndex < 0)
            {
                item.currentVideoIndex = 0;
            }

            PlayVideoAtIndex(item, item.currentVideoIndex);
            // Returning here keeps the PNG branch from also running for clip items.
            return;
        }

        // 優先順位2：PNG画像アニメーション(animationFrames)のみ
        if (item.animationFrames != null && item.animationFrames.Length > 0)
        {
            // もし動画が再生中ならば停止し、レンダーテクスチャをクリアしておく
            if (videoPlayer != null && videoPlayer.isPlaying)
            {
                videoPlayer.Stop();
                ResetRenderTexture();
            }

            // 表示先を切り替え (通常Image有効)
            if (targetRawImage != null) targetRawImage.gameObject.SetActive(false);
            if (targetImage != null) targetImage.gameObject.SetActive(true);

            // 従来のPNGアニメーションを再生
            item.currentFrameIndex = 0;
            // Resetting to frame 0 with a zero timer means a retrigger always replays the
            // animation from the start.
            item.timer = 0f;
            item.isPlaying = true;
            
            if (targetImage != null)
            {
                targetImage.sprite = item.animationFrames[0];
            }
            
            // The item's sound plays now, and again each time UpdateAnimations wraps back to frame
            // 0.
            PlaySound(item.soundEffect);
        }
    }

    private void PlayVideoAtIndex(KeyAnimationItem item, int index)
    {
        // Out-of-range indices and entries without a clip leave the player as it was.
        if (index < 0 || index >= item.videoItems.Count) return;
        VideoClipItem clipItem = item.videoItems[index];
        if (clipItem.videoClip != null && videoPlayer != null)
        {
            videoPlayer.Stop();
            // 動画を止めた直後にRenderTexture（黒塗り）を確実にリリースして再生開始時の「黒一瞬フラッシュ」を防止
            ResetRenderTexture();
            
            videoPlayer.clip = clipItem.videoClip;
            videoPlayer.time = 0; // 時間リセット
            videoPlayer.Play();
            // Each clip carries its own sound, which plays at every clip start, including the ones
            // OnVideoEndReached chains.
            PlaySound(clipItem.soundEffect);
        }
    }

    /// <summary>
    /// VideoPlayerに紐付いているRenderTextureをリリースし、表示上の黒塗りや前回の残像をクリアします。
    /// </summary>
    private void ResetRenderTexture()
    {
        if (videoPlayer != null && videoPlayer.targetTexture != null)
        {
            // Release frees the texture's GPU contents while the texture object stays assigned to
            // the player.
            videoPlayer.targetTexture.Release();
        }
    }

    /// <summary>
    /// VideoPlayerのループ位置到達コールバック (キューのポインタ進行処理)
    /// </summary>
    private void OnVideoEndReached(VideoPlayer source)
    {
        // The handler does not check which item started the clip and advances whichever item is
        // active. Once StopCurrentAnimation clears activeKeyItem, nothing chains.
        if (activeKeyItem != null && activeKeyItem.videoItems != null && activeKeyItem.videoItems.Count > 0)
        {
            // 探索ポインタを1つ進める（末尾到達時は0へ循環）
            activeKeyItem.currentVideoIndex = (activeKeyItem.currentVideoIndex + 1) % activeKeyItem.videoItems.Count;

            // 次の動画番号を再生
            PlayVideoAtIndex(activeKeyItem, activeKeyItem.currentVideoIndex);
        }
    }

    private void StopCurrentAnimation()
    {
        if (activeKeyItem != null)
        {
            activeKeyItem.isPlaying = false;
            // currentVideoIndex is left as it is, so a later trigger without a start index resumes
            // from that clip.
            if (activeKeyItem.linkedUiButton != null)
                activeKeyItem.linkedUiButton.SetSelectedState(false);
            activeKeyItem = null;
        }

        if (videoPlayer != null && videoPlayer.isPlaying)
        {
            videoPlayer.Stop();
            ResetRenderTexture();
        }
    }

    private void PlaySound(AudioClip clip)
    {
        if (audioSource != null && clip != null)
        {
            audioSource.Stop();
            audioSource.PlayOneShot(clip);
        }
    }

    private void UpdateAnimations()
    {
        // PNG画像アニメーションのフレーム更新（動画再生中はスキップ）
        if (activeKeyItem != null && activeKeyItem.isPlaying)
        {
            // Clip items are skipped because video drives them, and so are items with no frames.
            if ((activeKeyItem.videoItems != null && activeKeyItem.videoItems.Count > 0) ||
                activeKeyItem.animationFrames == null ||
                activeKeyItem.animationFrames.Length == 0)
            {
                return;
            }

            activeKeyItem.timer += Time.deltaTime;

            float currentRate = (speedBoostToggle != null && speedBoostToggle.isOn) ? boostedFrameRate : activeKeyItem.frameRate;
            // The rate is floored at 1 so the division never uses zero. A rate of 24 gives about
            // 0.0417 s per frame, and a rate of 0 is treated as 1 frame per second.
            float frameTime = 1f / Mathf.Max(currentRate, 1f);

            if (activeKeyItem.timer >= frameTime)
            {
                // Subtracting keeps the leftover time, but at most one frame advances per Update,
                // so the animation cannot run faster than the game's frame rate.
                activeKeyItem.timer -= frameTime;
                activeKeyItem.currentFrameIndex++;

                // Wrapping makes the animation loop and replays its sound on every loop.
                if (activeKeyItem.currentFrameIndex >= activeKeyItem.animationFrames.Length)
                {
                    activeKeyItem.currentFrameIndex = 0;
                    PlaySound(activeKeyItem.soundEffect);
                }

                if (targetImage != null)
                {
                    targetImage.sprite = activeKeyItem.animationFrames[activeKeyItem.currentFrameIndex];
                }
            }
        }
    }

    /// <summary>
    /// パーリンノイズを使用してカメラ手振れ（Position, Scale, Rotation）を計算する。
    /// </summary>
    private void UpdateCameraShake()
    {
        if (targetRectTransform == null) return;

        if (isCameraShakeEnabled)
        {
            // 1. 位置（Position）の手振れ：XY平面のランダムな微細な移動
            float offsetX = (Mathf.PerlinNoise(Time.time * positionSpeed, 0.0f) - 0.5f) * 2.0f * positionIntensity;
            // PerlinNoise returns roughly 0 to 1, so each axis offset spans about plus or minus
            // positionIntensity. With intensity 10, a noise value of 0.7 gives +4. X and Y sample
            // different noise lines, so they move independently.
            float offsetY = (Mathf.PerlinNoise(0.0f, Time.time * positionSpeed) - 0.5f) * 2.0f * positionIntensity;
            targetRectTransform.localPosition = initialPosition + new Vector3(offsetX, offsetY, 0f);

            // 2. 大きさ（Scale）の手振れ（緩やかに拡大率100%～maxScalePercentで伸縮）
            float t = (Mathf.Sin(Time.time * scaleSpeed) + 1.0f) / 2.0f;
            // t follows the sine between 0 and 1, so the scale swings smoothly between 1 and
            // maxScalePercent. At t 0.5 with 1.05, the factor is 1.025.
            float scaleFactor = Mathf.Lerp(1.0f, maxScalePercent, t);
            targetRectTransform.localScale = initialScale * scaleFactor;

            // 3. 角度（Rotation）の手振れ（平面に対して微細にZ軸回転）
            float rotAngle = (Mathf.PerlinNoise(Time.time * rotationSpeed, 1.0f) - 0.5f) * 2.0f * rotationIntensity;
            // This uses the same noise mapping as position, so the Z tilt stays within about plus
            // or minus rotationIntensity degrees around the initial rotation. Sampling row 1.0
            // keeps it apart from the X offset, which samples row 0.
            targetRectTransform.localRotation = initialRotation * Quaternion.Euler(0, 0, rotAngle);
        }
        else
        {
            // OFFの場合は初期Transformに復帰
            targetRectTransform.localPosition = initialPosition;
            targetRectTransform.localScale = initialScale;
            targetRectTransform.localRotation = initialRotation;
        }
    }

    /// <summary>
    /// 音量スライダーからAudioSourceの音量(volume)を操作・公開するメソッド
    /// </summary>
    public void SetSEVolume(float volume)
    {
        // Called through the slider listener, which Start adds only when both the slider and
        // audioSource are set.
        audioSource.volume = volume;
    }

    /// <summary>
    /// 手振れのON/OFFを切り替えるメソッド
    /// </summary>
    public void SetCameraShake(bool isEnabled)
    {
        // Takes effect on the next Update. Turning it off restores the rest pose on that frame.
        isCameraShakeEnabled = isEnabled;
    }

    private DifficultyCategory GetCurrentCategory()
    {
        return GetCategoryByIndex(currentDifficultyIndex);
    }

    private DifficultyCategory GetCategoryByIndex(int index)
    {
        // Returns null for a missing list or an out-of-range index, and the callers check for null
        // before using the category.
        if (difficultyCategories == null || index < 0 || index >= difficultyCategories.Count) return null;
        return difficultyCategories[index];
    }
    #endregion
}

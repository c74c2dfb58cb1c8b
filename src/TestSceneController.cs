/*
 * Maps the GameManager's tension value to one of four sprite sets and frame lengths. Every frame
 * it keeps a looping waiting animation and a looping sound effect in step with that value. It
 * plays a one-shot action animation on a space or arrow key press, or when OnAutoPlaySpacePressed
 * is called. The waiting loop restarts only when the chosen sprite array changes, and the sound
 * restarts only when the chosen clip changes. Without a GameManager, Update does nothing.
 */
using UnityEngine;

public class TestSceneController : MonoBehaviour
{
    [Header("アニメを表示するコンポーネント")]
    public UISpriteAnimator waitingAnimator;
    public UISpriteAnimator actionAnimator;

    [Header("テンション別待機アニメ")]
    public Sprite[] waitingLow;
    public Sprite[] waitingMid;
    public Sprite[] waitingHigh;
    public Sprite[] waitingMax;

    [Header("テンション別アクションアニメ")]
    public Sprite[] actionLow;
    public Sprite[] actionMid;
    public Sprite[] actionHigh;
    public Sprite[] actionMax;

    [Header("SE Settings")]
    public AudioSource loopAudioSource;
    public AudioClip seLow;
    public AudioClip seMid;
    public AudioClip seHigh;
    [Header("GameManager参照")]
    public GameManager gameManager;

    [Header("待機アニメのフレーム長")]
    public int waitingFrameLengthLow = 8;
    public int waitingFrameLengthMid = 6;
    public int waitingFrameLengthHigh = 4;
    public int waitingFrameLengthMax = 2;

    [Header("アクションアニメのフレーム長")]
    public int actionFrameLengthLow = 8;
    public int actionFrameLengthMid = 6;
    public int actionFrameLengthHigh = 4;
    public int actionFrameLengthMax = 2;

    private Sprite[] currentWaitingSprites;
    private AudioClip currentLoopClip = null;
    private bool isSEEnabled = true;

    void Start()
    {
        if (gameManager == null)
        {
            // Falls back to a GameManager found in the loaded scenes when none is assigned in the
            // Inspector.
            gameManager = FindObjectOfType<GameManager>();
        }

        if (loopAudioSource != null)
        {
            // Looping keeps each tension clip playing until UpdateTensionSE swaps it.
            loopAudioSource.loop = true;
        }

        if (gameManager == null) return;

        UpdateWaitingAnim();
        UpdateTensionSE();
    }

    void Update()
    {
        if (gameManager == null) return;

        UpdateWaitingAnim();
        UpdateTensionSE();

        // キーボード入力でアクションアニメを再生
        if (Input.GetKeyDown(KeyCode.Space)
            || Input.GetKeyDown(KeyCode.UpArrow)
            || Input.GetKeyDown(KeyCode.DownArrow)
            || Input.GetKeyDown(KeyCode.LeftArrow)
            || Input.GetKeyDown(KeyCode.RightArrow))
        {
            PlayActionAnim();
        }
    }

    public void SetLoopSEEnabled(bool enabled)
    {
        isSEEnabled = enabled;
        if (loopAudioSource == null) return;

        if (!isSEEnabled)
        {
            loopAudioSource.Stop();
        }
        else
        {
            // Clearing the cached clip makes UpdateTensionSE see a change even when the tension
            // band is the same as before the sound was turned off, so the stopped source starts
            // again.
            currentLoopClip = null; // Force update on next loop
            UpdateTensionSE();
        }
    }

    void UpdateWaitingAnim()
    {
        float tension = gameManager.TensionPercentage;
        Sprite[] targetSprites = GetWaitingSpritesByTension(tension);
        int targetFrameLength = GetWaitingFrameLengthByTension(tension);

        // Compares array references, not contents. If two bands share the same array, crossing
        // between them keeps the running loop and its old frame length.
        if (targetSprites == currentWaitingSprites)
            return; // 再生中は再起動しない

        currentWaitingSprites = targetSprites;

        if (waitingAnimator != null && currentWaitingSprites != null && currentWaitingSprites.Length > 0)
        {
            waitingAnimator.StartLoop(currentWaitingSprites, targetFrameLength);
        }
    }

    void UpdateTensionSE()
    {
        if (loopAudioSource == null || !isSEEnabled) return;

        float tension = gameManager.TensionPercentage;
        AudioClip targetClip = null;

        // Sound uses only three bands, with everything above 0.66, including full tension, on
        // seHigh. The sprite helpers split off a fourth band at 1.0.
        if (tension <= 0.33f) targetClip = seLow;
        else if (tension <= 0.66f) targetClip = seMid;
        else targetClip = seHigh;

        // When the current band has no clip assigned, the source is stopped and stays silent.
        if (targetClip != currentLoopClip)
        {
            currentLoopClip = targetClip;
            loopAudioSource.Stop();
            if (currentLoopClip != null)
            {
                loopAudioSource.clip = currentLoopClip;
                loopAudioSource.Play();
            }
        }
    }

    public void PlayActionAnim()
    {
        float tension = gameManager.TensionPercentage;
        Sprite[] targetSprites = GetActionSpritesByTension(tension);
        int targetFrameLength = GetActionFrameLengthByTension(tension);

        if (actionAnimator == null || targetSprites == null || targetSprites.Length == 0)
            return;

        // PlayOnce uses per-frame lengths only when their count matches the sprite count. The
        // band's value is therefore copied to every frame; otherwise the animator's default length
        // would apply.
        int[] targetLengths = new int[targetSprites.Length];
        for (int i = 0; i < targetLengths.Length; i++)
        {
            targetLengths[i] = targetFrameLength;
        }

        actionAnimator.PlayOnce(targetSprites, targetLengths);
    }

    /// <summary>
    /// "オートプレイ空キーが押された瞬間" のイベント受け口。
    /// GameManager の OnAutoPlaySpacePressed を Inspector で接続する。
    /// </summary>
    public void OnAutoPlaySpacePressed()
    {
        PlayActionAnim();
    }

    // --- ヘルパーメソッド ---
    Sprite[] GetWaitingSpritesByTension(float tension)
    {
        // Tension 0.2 is Low, 0.5 is Mid, 0.9 is High, and only 1.0 or above is Max. All four
        // helpers use these same thresholds, so the sprites and frame lengths always come from the
        // same band.
        if (tension <= 0.33f) return waitingLow;
        if (tension <= 0.66f) return waitingMid;
        if (tension < 1.0f) return waitingHigh;
        return waitingMax;
    }

    Sprite[] GetActionSpritesByTension(float tension)
    {
        if (tension <= 0.33f) return actionLow;
        if (tension <= 0.66f) return actionMid;
        if (tension < 1.0f) return actionHigh;
        return actionMax;
    }

    int GetWaitingFrameLengthByTension(float tension)
    {
        if (tension <= 0.33f) return waitingFrameLengthLow;
        if (tension <= 0.66f) return waitingFrameLengthMid;
        if (tension < 1.0f) return waitingFrameLengthHigh;
        return waitingFrameLengthMax;
    }

    int GetActionFrameLengthByTension(float tension)
    {
        if (tension <= 0.33f) return actionFrameLengthLow;
        if (tension <= 0.66f) return actionFrameLengthMid;
        if (tension < 1.0f) return actionFrameLengthHigh;
        return actionFrameLengthMax;
    }
}

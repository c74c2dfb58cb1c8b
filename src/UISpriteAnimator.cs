/*
 * Plays sprite sequences on a single UI Image by swapping its sprite from a coroutine, either
 * looping without end or playing once and then hiding the image. Only one coroutine runs at a
 * time: StartLoop and PlayOnce stop the current one first. A one-shot therefore interrupts a loop,
 * and the loop does not resume by itself. Frame lengths are counts of frames at frameRate, turned
 * into seconds for WaitForSeconds.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// UI Image 専用の汎用スプライトアニメーション制御クラス。
/// 再生速度は固定（基準FPSから逆算、例: 24fps → 1マス=3フレーム）。
/// GameObject の生死ではなく、Sprite の差し替え で制御する。
/// </summary>
public class UISpriteAnimator : MonoBehaviour
{
    [Header("基本設定")]
    [Tooltip("アニメ計算の基準FPS（通常は 24 にする）")]
    [SerializeField] private float frameRate = 24f;

    [Tooltip("コマ長が与えられていない場合に使うデフォルトのフレーム長（フレーム数, 例:3）")]
    [SerializeField] private int defaultFrameLength = 3;

    [Header("表示先のUI Image（必須）")]
    [SerializeField] private Image targetImage;

    // 実行中のコルーチン（重複させない用）
    private Coroutine playCoroutine;

    void Awake()
    {
        if (targetImage == null)
        {
            Debug.LogError("UISpriteAnimator: targetImage が設定されていません。Inspectorで割り当ててください。", this);
        }

        // 初期状態では表示しない（アニメ開始まで非表示）
        if (targetImage != null)
        {
            targetImage.enabled = false;
        }
    }

    /// <summary>
    /// 連続ループ再生。frameLength はフレーム数（例: 3 → 3フレーム 表示）。
    /// 実際の表示時間 = frameLength / frameRate 秒。
    /// </summary>
    public void StartLoop(Sprite[] frames, int frameLength)
    {
        // A null or empty array is ignored and leaves any current animation running.
        if (frames == null || frames.Length == 0) return;

        StopPlaying();
        playCoroutine = StartCoroutine(LoopCoroutine(frames, frameLength));
    }

    /// <summary>
    /// アニメを停止して非表示にする。
    /// </summary>
    public void StopLoop()
    {
        StopPlaying();
        if (targetImage != null) targetImage.enabled = false;
    }

    private IEnumerator LoopCoroutine(Sprite[] frames, int frameLength)
    {
        if (targetImage == null) yield break;

        // 表示を有効化
        targetImage.enabled = true;

        int idx = 0;
        // A frameLength below 1 is raised to 1, so each sprite is still shown for at least 1/24 s
        // at the default rate.
        float waitSec = Mathf.Max(1, frameLength) / frameRate; // 例: 3 / 24 = 0.125
        while (true)
        {
            targetImage.sprite = frames[idx];
            yield return new WaitForSeconds(waitSec);

            // Wraps back to the first sprite. This loop never exits by itself; StopPlaying ends
            // it.
            idx = (idx + 1) % frames.Length;
        }
    }

    /// <summary>
    /// 1回だけ再生して自動で非表示に戻る。
    /// frameLengths が null or 要素数不一致の場合は defaultFrameLength を全コマに適用。
    /// </summary>
    /// <param name="frames">使用するスプライト配列</param>
    /// <param name="frameLengths">各コマのフレーム長（フレーム数）。null なら default を全コマに適用。</param>
    public void PlayOnce(Sprite[] frames, int[] frameLengths = null)
    {
        if (frames == null || frames.Length == 0) return;

        StopPlaying();
        playCoroutine = StartCoroutine(PlayOnceCoroutine(frames, frameLengths));
    }

    private IEnumerator PlayOnceCoroutine(Sprite[] frames, int[] frameLengths)
    {
        if (targetImage == null) yield break;

        // 表示を有効化
        targetImage.enabled = true;

        // 各コマの待機秒を事前計算（frameLengths のフレーム数 / frameRate）
        float[] seconds = new float[frames.Length];
        for (int i = 0; i < frames.Length; i++)
        {
            int frameLength = defaultFrameLength;
            // A length array whose count differs from the sprite count is ignored entirely, not
            // partly applied. For example, 5 sprites with 4 lengths all use defaultFrameLength.
            if (frameLengths != null && frameLengths.Length == frames.Length)
            {
                frameLength = Mathf.Max(1, frameLengths[i]);
            }
            seconds[i] = frameLength / frameRate; // 例: 2 / 24 = 0.0833
        }

        for (int i = 0; i < frames.Length; i++)
        {
            targetImage.sprite = frames[i];
            yield return new WaitForSeconds(seconds[i]);
        }

        // 再生終了後、自動で非表示に戻す
        targetImage.enabled = false;
        // Reached only when playback completes. An interrupted one-shot is cut off by
        // StopCoroutine before this point, and the next animation sets the image's visibility
        // itself.
        playCoroutine = null;
    }

    /// <summary>
    /// 実行中のコルーチンを止めて参照をクリア
    /// </summary>
    private void StopPlaying()
    {
        // playCoroutine is null when nothing is running or after a one-shot has finished, so there
        // is nothing to stop then.
        if (playCoroutine != null)
        {
            StopCoroutine(playCoroutine);
            playCoroutine = null;
        }
    }
}

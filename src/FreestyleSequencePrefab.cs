/*
 * When the object is enabled, it runs one coroutine that plays a start sound, slides a vertical
 * image up from below to a stop position over 0.5 s, holds it for 2.5 s, hides it, cycles sprites
 * on a second image for 3 s, and then destroys its own GameObject. Awake makes sure an AudioSource
 * exists before OnEnable starts the sequence. Every enable restarts the sequence from its first
 * step. A null vertical image skips the 0.5 s entry, so the run is then about 5.5 s instead of 6
 * s.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// FreestyleSequence_Prefab 用の演出制御スクリプト
/// コルーチンを使用して、縦PNG登場 → 停止（3秒間）→ 退場 → 8枚アニメループ（3秒間） の流れを制御します
/// </summary>
public class FreestyleSequencePrefab : MonoBehaviour
{
    [Header("【1】背景演出設定")]
    [Tooltip("両端の透けを隠すための全画面黒背景Image")]
    public Image blackBackground;

    [Header("【2】縦長PNG（前半3秒用）設定")]
    [Tooltip("前半で表示する縦長PNGのUI Imageコンポーネント")]
    public Image verticalImage;
    [Tooltip("下から登場する際の下方向オフセット距離（ピクセル単位）")]
    public float startYOffset = -1000f;
    [Tooltip("中央付近での停止位置オフセット（インスペクターで高さ調整用）")]
    public Vector2 stopPositionOffset = Vector2.zero;

    [Header("【3】8枚アニメーションPNG（後半3秒用）設定")]
    [Tooltip("後半で表示する画面ピッタリサイズのUI Imageコンポーネント")]
    public Image loopAnimImage;
    [Tooltip("ループ再生する8枚のPNGスプライト配列")]
    public Sprite[] animFrames = new Sprite[8];
    [Tooltip("アニメーションのコマ送り速度（FPS）")]
    public float frameRate = 8f;

    [Header("【4】SE・音声設定")]
    [Tooltip("再生開始（ボタン押下）と同時に鳴らす効果音")]
    public AudioClip startSE;
    [Tooltip("SE再生用のAudioSource")]
    public AudioSource audioSource;

    private Coroutine sequenceCoroutine;

    /// <summary>
    /// Awake runs before OnEnable on first activation, so PlaySequence can play the start sound
    /// even when no source was assigned in the inspector.
    /// </summary>
    private void Awake()
    {
        // AudioSourceの自動担保
        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
            if (audioSource == null)
            {
                audioSource = gameObject.AddComponent<AudioSource>();
            }
        }
    }

    private void OnEnable()
    {
        // 演出プレハブが有効になったら、演出開始コルーチンを実行
        if (sequenceCoroutine != null)
        {
            // Stops the previous handle before starting a new one, so two sequences never move the
            // same images at once.
            StopCoroutine(sequenceCoroutine);
        }
        sequenceCoroutine = StartCoroutine(PlaySequence());
    }

    private IEnumerator PlaySequence()
    {
        // 開始SEの再生
        if (audioSource != null && startSE != null)
        {
            audioSource.PlayOneShot(startSE);
        }

        // 初期状態のセットアップ
        if (blackBackground != null) blackBackground.gameObject.SetActive(true);
        if (verticalImage != null) verticalImage.gameObject.SetActive(true);
        if (loopAnimImage != null) loopAnimImage.gameObject.SetActive(false);

        // =========================================================
        // ① 前半（0秒〜3秒）：縦長PNGの登場と中央での停止
        // =========================================================
        if (verticalImage != null)
        {
            RectTransform rect = verticalImage.rectTransform;
            Vector2 targetPos = stopPositionOffset; // 停止位置（中央付近オフセット）
            // With the defaults, startYOffset -1000 and offset (0,0), the image starts at
            // (0,-1000) and ends at (0,0).
            Vector2 startPos = targetPos + new Vector2(0, startYOffset); // 初期位置（下から）

            float entryDuration = 0.5f; // 0.5秒でスッと登場
            float elapsedTime = 0f;

            while (elapsedTime < entryDuration)
            {
                elapsedTime += Time.deltaTime;
                // The clamp handles the last frame overshooting the duration: an elapsed time of
                // 0.52 gives t = 1, not 1.04.
                float t = Mathf.Clamp01(elapsedTime / entryDuration);
                // イージング: SmoothStepで自然な登場モーションを実現
                float easedT = Mathf.SmoothStep(0f, 1f, t);
                rect.anchoredPosition = Vector2.Lerp(startPos, targetPos, easedT);
                yield return null;
            }
            // 完全に停止位置にピタッと合わせる
            rect.anchoredPosition = targetPos;
        }

        // 画像が画面に停止して余韻を見せる時間: 2.5秒
        yield return new WaitForSeconds(2.5f);

        // =========================================================
        // ② 後半（3秒〜6秒）：8枚アニメPNGループ再生
        // =========================================================
        // 前半の縦長画像を即座に非表示にする
        if (verticalImage != null)
        {
            verticalImage.gameObject.SetActive(false);
        }

        if (loopAnimImage != null && animFrames != null && animFrames.Length > 0)
        {
            loopAnimImage.gameObject.SetActive(true);
            float loopDuration = 3f; // アニメループを3秒間継続
            float elapsedTime = 0f;
            float frameTimer = 0f;
            int currentFrame = 0;
            // At 8 fps the interval is 0.125 s; any frameRate below 1, including zero or negative,
            // is treated as 1 fps, which also avoids a division by zero.
            float frameInterval = 1f / Mathf.Max(frameRate, 1f);

            // 最初のフレームを即座に出す
            loopAnimImage.sprite = animFrames[0];

            while (elapsedTime < loopDuration)
            {
                float dt = Time.deltaTime;
                elapsedTime += dt;
                frameTimer += dt;

                // 設定されたFPSの間隔でコマ送り
                if (frameTimer >= frameInterval)
                {
                    // Subtracting keeps the leftover time, so the average rate holds: a timer of
                    // 0.14 carries 0.015 into the next frame. Only one sprite advances per Update,
                    // so a slow frame delays the animation rather than skipping sprites.
                    frameTimer -= frameInterval;
                    // Wraps to the first sprite after the last; with 8 frames, index 7 goes back
                    // to 0.
                    currentFrame = (currentFrame + 1) % animFrames.Length;
                    loopAnimImage.sprite = animFrames[currentFrame];
                }
                yield return null;
            }
        }
        else
        {
            // スプライト未設定でもタイミングは守る
            yield return new WaitForSeconds(3f);
        }

        // =========================================================
        // ③ ゲームオブジェクトの破棄
        // =========================================================
        Destroy(gameObject);
    }
}

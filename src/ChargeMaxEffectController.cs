/*
 * Plays a CHARGE MAX effect, a sound plus a frame-by-frame sprite animation on a UI Image, taken
 * from a list of effect sets. PlayEffect starts a coroutine that gets a set from
 * GetCurrentEffectSet, plays its sound, steps through its frames, then moves currentIndex on in
 * order or at random. The isPlaying flag blocks a second start while one is running. With repeat
 * on, sets keep playing with half a second between them.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class ChargeMaxEffectController : MonoBehaviour
{
    [System.Serializable]
    public class ChargeEffectSet
    {
        [Header("🔹このエフェクトで再生するSE")]
        public AudioSource effectSE;

        [Header("🔹このエフェクトのアニメーションフレーム")]
        [Tooltip("PNGを順にアタッチしてください（例：frame_01 → frame_02 → ...）")]
        public Sprite[] animationFrames;

        [Header("🔹アニメーションを表示するUI Image")]
        public Image targetImage;

        [Header("🔹1フレームあたりの再生時間(秒)")]
        [Tooltip("数値が小さいほど高速再生になります")]
        [Range(0.01f, 1f)]
        public float frameInterval = 0.1f;
    }

    [Header("💥 エフェクトセット（複数登録可）")]
    [Tooltip("例：1回目・2回目・3回目の演出をそれぞれ別に設定")]
    public List<ChargeEffectSet> effectSets = new List<ChargeEffectSet>();

    [Header("⚙️ 設定オプション")]
    [Tooltip("エフェクトをランダムで再生するかどうか")]
    public bool useRandom = false;

    [Tooltip("再生が終わったら自動的に繰り返すかどうか")]
    public bool repeat = false;

    private int currentIndex = 0;
    private bool isPlaying = false;

    /// <summary>
    /// CHARGE MAX発動時に呼び出す
    /// </summary>
    public void PlayEffect()
    {
        // A call made while an effect is running is dropped, not queued.
        if (isPlaying) return;
        StartCoroutine(PlayEffectCoroutine());
    }

    private IEnumerator PlayEffectCoroutine()
    {
        isPlaying = true;

        do
        {
            ChargeEffectSet currentSet = GetCurrentEffectSet();
            // A null or empty list ends the coroutine here, and clearing isPlaying lets a later
            // call try again.
            if (currentSet == null)
            {
                Debug.LogWarning("⚠️ 有効なエフェクトセットが存在しません。");
                isPlaying = false;
                yield break;
            }

            // --- 🎵 効果音再生 ---
            if (currentSet.effectSE != null)
                currentSet.effectSE.Play();

            // --- 🎞 アニメーション再生 ---
            if (currentSet.targetImage != null && currentSet.animationFrames.Length > 0)
            {
                currentSet.targetImage.gameObject.SetActive(true);

                for (int i = 0; i < currentSet.animationFrames.Length; i++)
                {
                    currentSet.targetImage.sprite = currentSet.animationFrames[i];
                    // The animation lasts frames times interval: 10 frames at 0.1 s show for about
                    // one second.
                    yield return new WaitForSeconds(currentSet.frameInterval);
                }

                // The Image is hidden after the last frame, so it is visible only while an effect
                // plays.
                currentSet.targetImage.gameObject.SetActive(false);
            }

            // --- 次の演出へ ---
            if (!useRandom)
            {
                currentIndex++;
                // In order mode the index wraps: with 3 sets, index 2 becomes 3 and is reset to 0.
                if (currentIndex >= effectSets.Count)
                    currentIndex = 0;
            }
            else
            {
                currentIndex = Random.Range(0, effectSets.Count);
            }

            // Without repeat, exactly one set plays for each PlayEffect call.
            if (!repeat)
                break;

            yield return new WaitForSeconds(0.5f); // 次の演出までの間隔
        }
        while (repeat);

        isPlaying = false;
    }

    /// <summary>
    /// 現在のエフェクトセットを取得
    /// </summary>
    private ChargeEffectSet GetCurrentEffectSet()
    {
        if (effectSets == null || effectSets.Count == 0)
            return null;

        if (useRandom)
        {
            int randIndex = Random.Range(0, effectSets.Count);
            return effectSets[randIndex];
        }
        else
        {
            if (currentIndex >= effectSets.Count)
                currentIndex = 0;
            return effectSets[currentIndex];
        }
    }
}

/*
 * Cycles a UI Image through the light sprites on a timer, and every two seconds may interrupt with
 * a blink whose frames play forward and then back. While a blink plays, isBlinking makes Update
 * return early, so both timers pause.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class SimpleEyeAnimation : MonoBehaviour
{
    [Header("目の光 (常に交互にループ)")]
    public Sprite[] lightSprites;
    public float lightChangeSpeed = 0.5f; // 光の切り替え速度

    [Header("瞬き (たまに割り込み)")]
    public Sprite[] blinkSprites;
    public float blinkFrameDuration = 0.08f; // パキッと動く速さ
    [Range(0f, 1f)] public float blinkProbability = 0.5f; // 2秒ごとに50%の確率

    private Image targetImage;
    private int currentLightIndex = 0;
    private float lightTimer = 0f;
    private float blinkCheckTimer = 0f;
    private bool isBlinking = false;

    void Start()
    {
        targetImage = GetComponent<Image>();
        if (lightSprites == null || lightSprites.Length < 2)
        {
            Debug.LogError("光の差分画像を2枚以上セットしてください。");
        }
    }

    void Update()
    {
        if (isBlinking) return; // 瞬き中は光の切り替えを止める

        // 2. 光の切り替え処理
        lightTimer += Time.deltaTime;
        if (lightTimer >= lightChangeSpeed)
        {
            lightTimer = 0f;
            // The modulo wraps the index, so with three sprites index 2 steps back to 0.
            currentLightIndex = (currentLightIndex + 1) % lightSprites.Length;
            targetImage.sprite = lightSprites[currentLightIndex];
        }

        // 3. 瞬きの抽選処理 (2秒ごと)
        blinkCheckTimer += Time.deltaTime;
        if (blinkCheckTimer >= 2f)
        {
            blinkCheckTimer = 0f;
            // Random.value lies between 0 and 1, so a probability of 0 means no blink.
            if (Random.value < blinkProbability) // 確率で発生
            {
                StartCoroutine(PlayBlinkRoutine());
            }
        }
    }

    IEnumerator PlayBlinkRoutine()
    {
        isBlinking = true;

        // 閉じる
        foreach (var sprite in blinkSprites)
        {
            targetImage.sprite = sprite;
            yield return new WaitForSeconds(blinkFrameDuration);
        }

        // 開く
        for (int i = blinkSprites.Length - 2; i >= 0; i--)
        {
            // The index starts at Length - 2 so the last frame is not shown twice; with four
            // sprites the frames run 0,1,2,3,2,1,0.
            targetImage.sprite = blinkSprites[i];
            yield return new WaitForSeconds(blinkFrameDuration);
        }

        isBlinking = false;
        // Without this reset, light time from before the blink would carry over.
        lightTimer = 0f; // 瞬きが終わったら光のタイマーもリセット
    }
}

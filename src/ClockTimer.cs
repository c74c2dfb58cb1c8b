/*
 * Turns song progress into clock-hand angles each frame: the long hand makes one full turn over
 * songDuration seconds and the short hand moves shortHandRotateAngle degrees from its start angle.
 * Counting stops when StopTimer is called or the duration is reached, and ResetTimer starts again
 * from zero.
 */
using UnityEngine;

public class ClockTimer : MonoBehaviour
{
    [Header("=== 時間設定 ===")]
    [Tooltip("曲の長さ（秒）を入力してください")]
    public float songDuration = 180f;

    [Tooltip("1曲で短針が動く角度（1時間分なら30度）")]
    public float shortHandRotateAngle = 30f;

    [Header("=== 時計の針（RectTransform） ===")]
    public RectTransform longHand;
    public RectTransform shortHand;

    [Header("=== 短針の回転設定 ===")]
    [Tooltip("開始時の短針の角度（0度 = 12時、-30度 = 1時...）")]
    public float shortHandStartAngle = 0f;

    private float elapsedTime = 0f;
    private bool isStopped = false;

    private void Update()
    {
        // A songDuration of 0 or less returns here at once, so the division below never runs with
        // a zero divisor.
        if (isStopped || elapsedTime >= songDuration)
            return;

        elapsedTime += Time.deltaTime;
        float progress = Mathf.Clamp01(elapsedTime / songDuration);

        // --- 長針は1周回転（UI上で反時計回りにしたい場合は -progress を設定） ---
        if (longHand != null)
        {
            float longHandAngle = 360f * progress;
            longHand.localRotation = Quaternion.Euler(0f, 0f, -longHandAngle);
        }

        // --- 短針は開始角度から加算で1時間分回転 ---
        if (shortHand != null)
        {
            // At 90 s of a 180 s song progress is 0.5: the long hand is at 180° and the short hand
            // at 0 + 30 × 0.5 = 15°; the angles are negated so the hands turn clockwise.
            float shortHandAngle = shortHandStartAngle + (shortHandRotateAngle * progress);
            shortHand.localRotation = Quaternion.Euler(0f, 0f, -shortHandAngle);
        }
    }

    public void StopTimer()
    {
        isStopped = true;
    }

    public void ResetTimer()
    {
        elapsedTime = 0f;
        isStopped = false;
    }
}

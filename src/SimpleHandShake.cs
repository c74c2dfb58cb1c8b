/*
 * Adds a continuous hand-held wobble to a transform, offsetting its local position and Z rotation
 * with Perlin noise and pulsing its scale, all relative to the pose captured in Start. Every frame
 * rebuilds the transform from those stored values rather than adding to the current one. Position
 * and rotation are rewritten only while their toggles are on, but scale is rewritten every frame,
 * because baseScalePercent applies even when useScale is off.
 */
using UnityEngine;

public class SimpleHandShake : MonoBehaviour
{
    [Header("ベース設定")]
    [Tooltip("基本の大きさを何％にするか（1.1 = 110%）。背景の隙間対策。")]
    public float baseScalePercent = 1.1f;

    [Header("位置の揺れ (Position)")]
    public bool usePosition = true;
    public float positionIntensity = 0.05f;
    public float positionSpeed = 1.5f;

    [Header("回転の揺れ (Rotation)")]
    public bool useRotation = true;
    public float rotationIntensity = 1.0f;
    public float rotationSpeed = 0.8f;

    [Header("スケールの揺れ (Scale)")]
    public bool useScale = true;
    [Tooltip("ベースの大きさからさらにどれくらい膨らむか。")]
    public float scaleRange = 0.05f;
    public float scaleSpeed = 1.0f;

    private Vector3 initialPosition;
    private Quaternion initialRotation;
    private Vector3 originalScale;

    // 各アニメーションが同調しないようにシード値を分ける
    private float seedX, seedY, seedZ;

    void Start()
    {
        // インスペクタで設定した位置・回転をスタート地点にする
        initialPosition = transform.localPosition;
        initialRotation = transform.localRotation;
        originalScale = transform.localScale; // Canvasで設定したスケールを取得

        // 有機的なパーリンノイズのためのランダムなオフセット
        seedX = Random.value * 100f;
        seedY = Random.value * 100f;
        seedZ = Random.value * 100f;
    }

    void Update()
    {
        // --- 1. 位置の計算 ---
        if (usePosition)
        {
            // パーリンノイズで -1.0 〜 1.0 の滑らかな値を作る
            float offsetX = (Mathf.PerlinNoise(Time.time * positionSpeed + seedX, 0f) - 0.5f) * 2f;
            float offsetY = (Mathf.PerlinNoise(0f, Time.time * positionSpeed + seedY) - 0.5f) * 2f;

            // PerlinNoise returns about 0 to 1, so a sample of 0.75 becomes (0.75 - 0.5) * 2 =
            // 0.5, and with positionIntensity 0.05 the offset is 0.025 units.
            transform.localPosition = initialPosition + new Vector3(offsetX, offsetY, 0f) * positionIntensity;
        }

        // --- 2. 回転の計算 ---
        if (useRotation)
        {
            // The noise result times rotationIntensity is the added tilt in degrees, so the
            // default 1.0 keeps it within about ±1°.
            float angle = (Mathf.PerlinNoise(Time.time * rotationSpeed + seedZ, seedZ) - 0.5f) * 2f;
            // 元の回転にプラスしてZ軸でゆらゆらさせる
            transform.localRotation = initialRotation * Quaternion.Euler(0f, 0f, angle * rotationIntensity);
        }

        // --- 3. スケールの計算 ---
        float totalScale = baseScalePercent; // ★ベースのサイズ（110%）を適用する

        if (useScale)
        {
            // PingPong climbs from 0 to 1 and back. With scaleSpeed 1 a full swell and shrink
            // takes two seconds, and with the defaults the factor swings between 1.10 and 1.15.
            float pulse = Mathf.PingPong(Time.time * scaleSpeed, 1f);
            totalScale += pulse * scaleRange; // ベースサイズからさらに膨らむ
        }

        // Multiplies the scale captured in Start instead of replacing it, so a Canvas scale of 2
        // becomes 2.2 to 2.3 with the defaults.
        transform.localScale = originalScale * totalScale;
    }
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Mirrors tension onto the fill image every frame, so inspector edits show up during play.
/// </summary>
public class TensionBar : MonoBehaviour
{
    public Image fillImage; // Inspector で Fill Amount を割り当てる
    [Range(0, 1)]
    public float tension; // 0.0 〜 1.0

    void Update()
    {
        // 手動でテストする場合
        fillImage.fillAmount = tension;
    }

    // 複数の横棒に柔軟に対応できるよう public 関数化
    public void SetTension(float value)
    {
        // Clamped so values outside 0 to 1 from callers never overfill or invert the bar.
        tension = Mathf.Clamp01(value);
    }
}

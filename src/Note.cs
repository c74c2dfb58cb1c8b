using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One note in the active row. GameManager reads the key from the object's name (Note_Space,
/// Note_Up, ...).
/// </summary>
public class Note : MonoBehaviour
{
    [Tooltip("ミスしたノーツの色")]
    public Color missColor = new Color(0.4f, 0.4f, 0.4f, 1f);

    public bool IsJudged { get; private set; }

    // 成功：ノーツを消す
    public void PlaySuccessEffect()
    {
        IsJudged = true;
        gameObject.SetActive(false);
    }

    // ミス：ノーツをグレーにする
    public void PlayMissEffect()
    {
        IsJudged = true;
        Image image = GetComponent<Image>();
        if (image != null) image.color = missColor;
    }
}

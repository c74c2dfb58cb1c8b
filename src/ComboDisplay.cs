/*
 * Shows the current combo as yellow text and fades it out when the combo falls to zero.
 * UpdateComboText either shows the count at full opacity or starts the FadeOut coroutine, and any
 * fade already running is stopped first so an old fade never dims a new combo.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class ComboDisplay : MonoBehaviour
{
    [Header("コンボ表示用テキスト")]
    public Text comboText;

    [Header("フェード設定")]
    public float fadeDuration = 0.5f;

    private Coroutine fadeCoroutine;

    void Start()
    {
        if (comboText != null)
        {
            comboText.gameObject.SetActive(false);
            comboText.color = new Color(1f, 1f, 0f, 1f);
        }
    }

    public void UpdateComboText(int combo)
    {
        if (comboText == null) return;

        if (fadeCoroutine != null)
        {
            StopCoroutine(fadeCoroutine);
            fadeCoroutine = null;
        }

        if (combo > 0)
        {
            comboText.color = new Color(1f, 1f, 0f, 1f);
            comboText.gameObject.SetActive(true);
            comboText.text = combo.ToString() + " Combo!";
        }
        else
        {
            fadeCoroutine = StartCoroutine(FadeOut());
        }
    }

    private IEnumerator FadeOut()
    {
        Color startColor = comboText.color;
        float timer = 0f;

        while (timer < fadeDuration)
        {
            timer += Time.deltaTime;
            // Alpha falls linearly; with the default 0.5 s it is 0.5 after 0.25 s.
            float alpha = Mathf.Lerp(1f, 0f, timer / fadeDuration);
            comboText.color = new Color(startColor.r, startColor.g, startColor.b, alpha);
            yield return null;
        }

        comboText.gameObject.SetActive(false);
        // Full alpha is put back after hiding so the text is visible the next time it is shown.
        comboText.color = new Color(startColor.r, startColor.g, startColor.b, 1f);
    }
}

/*
 * Sets up one on-screen button for a freestyle key: its label, thumbnail and an optional dropdown
 * for the video to start from. Setup must run first, since it stores the FreeStyleManager that
 * clicks and dropdown changes are passed to along with this button's key. GetSelectedVideoIndex
 * and SetSelectedState let the manager read the chosen video and highlight the playing key.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class FreestyleButton : MonoBehaviour
{
    public KeyCode key;
    public Image thumbnailImage; // UI 上のサムネイル表示 Image
    public TextMeshProUGUI keyText; // ボタン上の文字（任意）

    [Tooltip("動画のスタート位置を選択するDropdown")]
    public TMP_Dropdown videoStartDropdown; // ドロップダウンUI

    [Tooltip("再生中のキーを強調する色")]
    public Color selectedColor = new Color(0.0f, 0.5f, 1.0f, 1.0f);

    private FreeStyleManager manager; // MGR参照
    private Image buttonImage;
    private Color originalColor = Color.white;

    public void Setup(FreeStyleManager mgr, KeyCode assignedKey, Sprite thumbnail, int videoCount = 0, int initialVideoIndex = 0)
    {
        manager = mgr;
        key = assignedKey;

        if (keyText != null)
        {
            keyText.text = key.ToString();
        }

        if (thumbnailImage != null && thumbnail != null)
        {
            thumbnailImage.sprite = thumbnail;
        }

        // ドロップダウンの初期化
        if (videoStartDropdown != null)
        {
            if (videoCount > 0)
            {
                videoStartDropdown.gameObject.SetActive(true);
                videoStartDropdown.ClearOptions();
                List<string> options = new List<string>();
                // Options are labeled from 1 while the dropdown value stays 0-based, so option "1"
                // means video index 0.
                for (int i = 1; i <= videoCount; i++)
                {
                    options.Add($"{i}");
                }
                videoStartDropdown.AddOptions(options);
                // Old listeners are removed before the value is set, so repeated Setup calls don't
                // stack handlers and the initial value isn't passed to the manager.
                videoStartDropdown.onValueChanged.RemoveAllListeners();
                // An out-of-range start index is clamped: with 3 videos, index 5 becomes 2, shown
                // as "3".
                videoStartDropdown.value = Mathf.Clamp(initialVideoIndex, 0, videoCount - 1);
                videoStartDropdown.RefreshShownValue();

                videoStartDropdown.onValueChanged.AddListener((val) =>
                {
                    if (manager != null)
                    {
                        manager.OnVideoDropdownChanged(key, val);
                    }
                });
            }
            else
            {
                videoStartDropdown.gameObject.SetActive(false);
            }
        }

        // ボタンのクリックイベントを登録
        Button button = GetComponent<Button>();
        if (button != null)
        {
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(OnButtonClicked);
        }
    }

    public void OnButtonClicked()
    {
        if (manager != null)
        {
            manager.OnButtonPressedByUI(key);
        }
    }

    /// <summary>
    /// 現在選択されているドロップダウンのインデックスを取得
    /// </summary>
    public int GetSelectedVideoIndex()
    {
        if (videoStartDropdown != null && videoStartDropdown.gameObject.activeSelf)
        {
            return videoStartDropdown.value;
        }
        // A hidden dropdown, as Setup leaves it when there are no videos, reads as index 0.
        return 0;
    }

    /// <summary>
    /// 再生中のキーのボタンを強調色にし、false で元の色に戻す
    /// </summary>
    public void SetSelectedState(bool isSelected)
    {
        if (buttonImage == null)
        {
            buttonImage = GetComponent<Image>();
            if (buttonImage == null) return;
            // The color is captured on the first call, before any highlight is applied, so passing
            // false later restores the button's starting color.
            originalColor = buttonImage.color;
        }
        buttonImage.color = isSelected ? selectedColor : originalColor;
    }
}

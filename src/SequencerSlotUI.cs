/*
 * Shows one slot of the sequencer strip, which FreeStyleManager sets up with the slot's index and
 * arrow visibility. A DraggableButton dropped on the slot is not stored here. Its key and
 * difficulty go to the manager's AssignKeyToSequencerSlot along with the slot index. The slot
 * keeps the assigned key and difficulty in public fields. It reports its duration and chosen clip
 * start through getters that fall back to defaults when a control is missing or hidden.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

/// <summary>
/// シーケンサーの1スロット。キーボタンをドロップすると、そのキー・難易度が登録される。
/// </summary>
public class SequencerSlotUI : MonoBehaviour, IDropHandler
{
    [Header("表示UI")]
    public Image thumbnailImage;
    public TextMeshProUGUI keyText;

    [Tooltip("動画のスタート位置を選択するDropdown")]
    public TMP_Dropdown videoStartDropdown;

    [Tooltip("このスロットの再生時間（秒）")]
    public Slider durationSlider;

    [Tooltip("次のスロットへの矢印")]
    public GameObject arrowObject;

    [HideInInspector] public KeyCode assignedKey = KeyCode.None;
    [HideInInspector] public int assignedDifficultyIndex = 0;

    private FreeStyleManager manager;
    private int slotIndex;

    public void Setup(FreeStyleManager mgr, int index, bool isArrow)
    {
        manager = mgr;
        slotIndex = index;
        if (arrowObject != null) arrowObject.SetActive(isArrow);
        // Setup always clears, so the slot reads as KeyCode.None until data is assigned.
        ClearSlot();
    }

    public void SetData(Sprite thumb, KeyCode key, int difficultyIndex, int clipCount, int videoStartIndex)
    {
        assignedKey = key;
        assignedDifficultyIndex = difficultyIndex;

        if (thumbnailImage != null) thumbnailImage.sprite = thumb;
        if (keyText != null) keyText.text = FreeStyleManager.GetKeyDisplayName(key);

        // 動画がある時だけドロップダウンを出す（FreestyleButton と同じ）
        if (videoStartDropdown != null)
        {
            videoStartDropdown.gameObject.SetActive(clipCount > 0);
            if (clipCount > 0)
            {
                videoStartDropdown.ClearOptions();
                List<string> options = new List<string>();
                // Labels start at 1 while the dropdown value stays 0-based: with clipCount 3, the
                // labels 1, 2 and 3 stand for values 0, 1 and 2.
                for (int i = 1; i <= clipCount; i++)
                {
                    options.Add($"{i}");
                }
                videoStartDropdown.AddOptions(options);
                // A saved start that is out of range is pulled into range; for example, 5 with 3
                // clips becomes 2.
                videoStartDropdown.value = Mathf.Clamp(videoStartIndex, 0, clipCount - 1);
                videoStartDropdown.RefreshShownValue();
            }
        }
    }

    public void ClearSlot()
    {
        assignedKey = KeyCode.None;
        assignedDifficultyIndex = 0;
        if (thumbnailImage != null) thumbnailImage.sprite = null;
        if (keyText != null) keyText.text = "";
        if (videoStartDropdown != null) videoStartDropdown.gameObject.SetActive(false);
    }

    public float GetDuration()
    {
        // Without a slider, the duration reads as 1 second.
        return durationSlider != null ? durationSlider.value : 1f;
    }

    public void SetDuration(float seconds)
    {
        if (durationSlider != null) durationSlider.value = seconds;
    }

    public int GetVideoStartIndex()
    {
        // A hidden dropdown, as when the key has no clips, reads as start 0 rather than as its
        // last value.
        if (videoStartDropdown != null && videoStartDropdown.gameObject.activeSelf)
        {
            return videoStartDropdown.value;
        }
        return 0;
    }

    public void OnDrop(PointerEventData eventData)
    {
        if (eventData.pointerDrag == null || manager == null) return;

        DraggableButton dragged = eventData.pointerDrag.GetComponent<DraggableButton>();
        if (dragged != null)
        {
            manager.AssignKeyToSequencerSlot(slotIndex, dragged.key, dragged.difficultyIndex);
        }
    }
}

/*
 * Shows and hides a credits panel. Start hides it and wires the open button to toggle it, while
 * the close button and an optional background button both close it; Escape closes it too while it
 * is open. Every method does nothing when no panel is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreditPanelManager : MonoBehaviour
{
    [Header("表示・非表示を切り替えるパネル")]
    [Tooltip("クレジット画面全体（暗転背景＋ウィンドウ）をアタッチします")]
    public GameObject creditPanel;

    [Header("ボタン設定")]
    [Tooltip("クレジットを開く（もう一度押すと閉じる）ボタン")]
    public Button openCreditButton;

    [Tooltip("クレジットを閉じるボタン")]
    public Button closeCreditButton;

    [Header("背景タップでの消去設定（任意）")]
    [Tooltip("CreditPanel（暗転背景）自体にButtonをアタッチしてここへ入れると、背景タップでも閉じられます")]
    public Button backgroundOverlayButton;

    void Start()
    {
        // 最初は非表示にしておく
        if (creditPanel != null)
        {
            creditPanel.SetActive(false);
        }

        // ボタンのクリックイベントを紐付け
        if (openCreditButton != null)
        {
            // The open button toggles rather than only opening, so pressing it a second time
            // closes the panel.
            openCreditButton.onClick.AddListener(ToggleCreditPanel);
        }

        if (closeCreditButton != null)
        {
            closeCreditButton.onClick.AddListener(CloseCreditPanel);
        }

        if (backgroundOverlayButton != null)
        {
            backgroundOverlayButton.onClick.AddListener(CloseCreditPanel);
        }
    }

    void Update()
    {
        // PC向け：Escキーを押したときも閉じるようにしておくと親切です
        if (creditPanel != null && creditPanel.activeSelf && Input.GetKeyDown(KeyCode.Escape))
        {
            // Reached only while the panel is active, so Escape has no effect when the credits are
            // already hidden.
            CloseCreditPanel();
        }
    }

    // --- パネルの表示・非表示をトグル（切り替え）する ---
    public void ToggleCreditPanel()
    {
        if (creditPanel != null)
        {
            bool isActive = creditPanel.activeSelf;
            creditPanel.SetActive(!isActive);
        }
    }

    // --- パネルを明示的に開く場合 ---
    public void OpenCreditPanel()
    {
        if (creditPanel != null)
        {
            creditPanel.SetActive(true);
        }
    }

    // --- パネルを明示的に閉じる場合 ---
    public void CloseCreditPanel()
    {
        if (creditPanel != null)
        {
            creditPanel.SetActive(false);
        }
    }
}

/*
 * Slides a UI panel between where it starts and a spot one full panel width or height away, toward
 * a chosen side. Start saves the starting anchored position as shown, works out the hidden one
 * from the panel size and direction, and hooks the button to TogglePanel. TogglePanel flips the
 * open flag, swaps the target and relabels the button, while Update eases the panel toward that
 * target every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class SlidingPanel : MonoBehaviour
{
    public enum PanelDirection
    {
        Left,
        Right,
        Top,
        Bottom
    }

    [Header("パネルの設定")]
    [Tooltip("このパネルがどの方向（上下左右）から出入りするか")]
    public PanelDirection panelDirection;

    [Tooltip("スライド移動のスピード（値が大きいほど高速）")]
    public float moveSpeed = 10f;

    [Header("ボタンの設定")]
    [Tooltip("開閉を制御するボタン")]
    public Button toggleButton;
    
    [Tooltip("テキストを変更する対象のTextコンポーネント")]
    public Text buttonText;

    [Tooltip("パネルが開いている（現れている）時のボタンテキスト (例: << や ▲)")]
    public string openText = "<<";
    
    [Tooltip("パネルが閉じている（引っ込んでいる）時のボタンテキスト (例: >> や ▼)")]
    public string closedText = ">>";

    private RectTransform rectTransform;
    private Vector2 shownPosition;
    private Vector2 hiddenPosition;
    private Vector2 targetPosition;
    /// <summary>
    /// Starts true to match Start setting the target to the shown position.
    /// </summary>
    private bool isOpen = true;

    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
    }

    void Start()
    {
        // ゲーム開始時点の位置を「表示された状態」として記憶する
        shownPosition = rectTransform.anchoredPosition;

        // サイズを取得して、どれだけ動かすべきか計算する
        float panelWidth = rectTransform.rect.width;
        float panelHeight = rectTransform.rect.height;

        // 方向に応じて隠れた時の座標を計算
        switch (panelDirection)
        {
            case PanelDirection.Left:
                // For example, shown (100, 0) with width 300 gives hidden (-200, 0).
                hiddenPosition = shownPosition - new Vector2(panelWidth, 0);
                break;
            case PanelDirection.Right:
                hiddenPosition = shownPosition + new Vector2(panelWidth, 0);
                break;
            case PanelDirection.Top:
                // Top adds the height because anchored y grows upward.
                hiddenPosition = shownPosition + new Vector2(0, panelHeight);
                break;
            case PanelDirection.Bottom:
                hiddenPosition = shownPosition - new Vector2(0, panelHeight);
                break;
        }

        // 最初は画面内にある状態からスタート
        targetPosition = shownPosition;

        // ボタンにクリック時の機能を登録
        if (toggleButton != null)
        {
            toggleButton.onClick.AddListener(TogglePanel);
        }

        UpdateButtonText();
    }

    void Update()
    {
        // Lerpを使ってヌルヌルとスライドさせます
        rectTransform.anchoredPosition = Vector2.Lerp(
            rectTransform.anchoredPosition, 
            targetPosition, 
            Time.deltaTime * moveSpeed
        );
    }

    /// <summary>
    /// ボタンから呼ばれるパネルの出し入れ機能
    /// </summary>
    public void TogglePanel()
    {
        isOpen = !isOpen;
        targetPosition = isOpen ? shownPosition : hiddenPosition;
        UpdateButtonText();
    }

    private void UpdateButtonText()
    {
        if (buttonText != null)
        {
            // Shows openText while open and closedText while closed.
            buttonText.text = isOpen ? openText : closedText;
        }
    }
}

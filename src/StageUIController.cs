/*
 * Runs a stage's waiting screen. Start wires the buttons to scene loads, then fills in the best
 * score and rank from SaveManager's entry at currentStageIndex. The next-stage button is shown
 * only when a following stage exists and is unlocked. Each scene change uses a configured scene
 * name, and a load with an empty name is skipped without a message.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class StageUIController : MonoBehaviour
{
    [Header("ステージ設定")]
    [Tooltip("このステージの番号 (Stage1なら 0)")]
    public int currentStageIndex;

    [Tooltip("このステージの演奏シーン名")]
    public string playSceneName;

    [Tooltip("次の待機シーン名 (例: Stage2WaitingRoom)")]
    public string nextWaitingSceneName;

    [Tooltip("戻る待機シーン名 (例: Stage1WaitingRoom)")]
    public string backWaitingSceneName;

    [Header("表示用UI")]
    public Text scoreText;
    public Text rankText;
    public Image stageArtImage;

    [Header("ボタン設定")]
    public Button startButton;

    [Tooltip("セレクト画面へ戻るボタン")]
    public Button backToTitleButton;
    public GameObject nextStageButton;
    public Button backStageButton;

    private void Start()
    {
        // The null-conditional skips unassigned buttons; listeners are added each time Start runs
        // for this object.
        startButton?.onClick.AddListener(StartGame);
        backToTitleButton?.onClick.AddListener(BackToSelect);

        if (nextStageButton != null)
        {
            // The next-stage button is held as a GameObject so RefreshUI can toggle its
            // visibility, so its Button component is fetched here for the click listener.
            Button btn = nextStageButton.GetComponent<Button>();
            if (btn != null) btn.onClick.AddListener(GoToNextStage);
        }

        if (backStageButton != null)
        {
            backStageButton.onClick.AddListener(GoToBackStage);
        }

        RefreshUI();
    }

    public void RefreshUI()
    {
        if (SaveManager.instance == null)
        {
            Debug.LogError("SaveManagerが見つかりません。TitleSceneから始めてください。");
            return;
        }

        StageData currentStage = SaveManager.instance.allStages[currentStageIndex];

        // N0 adds group separators and drops decimals. For example, 1234567 shows as 1,234,567
        // under a culture that groups with commas.
        if (scoreText) scoreText.text = "Best Score: " + currentStage.highScore.ToString("N0");
        if (rankText) rankText.text = "Rank: " + (string.IsNullOrEmpty(currentStage.rank) ? "-" : currentStage.rank);

        if (nextStageButton != null)
        {
            // With currentStageIndex 2 and five stages, index 3 decides visibility. On the last
            // stage, index 4, the next index 5 is out of range, so the button is hidden.
            int nextStageIndex = currentStageIndex + 1;
            if (nextStageIndex < SaveManager.instance.allStages.Count)
            {
                bool isNextUnlocked = SaveManager.instance.allStages[nextStageIndex].isUnlocked;
                nextStageButton.SetActive(isNextUnlocked);
            }
            else
            {
                // 次のステージがない場合はボタンを隠す
                nextStageButton.SetActive(false);
            }
        }
    }

    private void StartGame()
    {
        if (!string.IsNullOrEmpty(playSceneName))
        {
            SceneManager.LoadScene(playSceneName);
        }
    }

    // セレクト画面へ
    private void BackToSelect()
    {
        SceneManager.LoadScene("SelectScene");
    }

    private void GoToNextStage()
    {
        if (!string.IsNullOrEmpty(nextWaitingSceneName))
        {
            SceneManager.LoadScene(nextWaitingSceneName);
        }
    }

    // 戻るステージの待機場所に移動する
    private void GoToBackStage()
    {
        if (!string.IsNullOrEmpty(backWaitingSceneName))
        {
            SceneManager.LoadScene(backWaitingSceneName);
        }
    }
}

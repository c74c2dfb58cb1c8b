/*
 * Drives the stage select screen. On start it shows or hides each stage's lock overlay, and
 * enables or disables the button above it, using the unlock flags held by SaveManager. It also
 * provides handlers that load a waiting scene or return to the title. Overlays are matched to
 * stages purely by list position.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class StageSelectMenu : MonoBehaviour
{
    [Header("ステージロック設定")]
    [Tooltip("各ステージのロック用半透明オブジェクト（LockedPanel）を順番に登録してください")]
    public List<GameObject> lockPanels;

    private void Start()
    {
        RefreshLockStates();
    }

    public void RefreshLockStates()
    {
        if (SaveManager.instance == null)
        {
            Debug.LogWarning("SaveManagerが見つかりません。タイトルシーンから開始してください。");
            return;
        }

        // Panels beyond the number of saved stages are left as they are, and null entries are
        // skipped, so the list may be shorter or longer than allStages.
        for (int i = 0; i < lockPanels.Count; i++)
        {
            if (i < SaveManager.instance.allStages.Count)
            {
                bool isUnlocked = SaveManager.instance.allStages[i].isUnlocked;

                if (lockPanels[i] != null)
                {
                    lockPanels[i].SetActive(!isUnlocked);

                    // ロック状態ならボタンも押せなくする（二重構造対応）
                    Button btn = lockPanels[i].GetComponentInParent<Button>();
                    if (btn != null)
                    {
                        btn.interactable = isUnlocked;
                    }
                }
            }
        }
    }

    // 待機シーンへ直接遷移する（小クエスト ➚ ボタン用）
    public void GoToWaitingRoom(string sceneName)
    {
        if (!string.IsNullOrEmpty(sceneName))
        {
            SceneManager.LoadScene(sceneName);
        }
    }

    public void OnBack()
    {
        SceneManager.LoadScene("TitleScene");
    }
}

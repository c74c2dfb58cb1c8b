/*
 * On Start, marks every stage held by SaveManager as unlocked and cleared, writes the result with
 * Save, then has EdButtonLock recheck its visibility.
 */
using UnityEngine;

public class DevBuildUnlocker : MonoBehaviour
{
    [Header("生成するクリアデータ設定")]
    [Tooltip("全解禁時のハイスコア")]
    public int defaultHighScore = 999999;

    [Tooltip("全解禁時のランク")]
    public string defaultRank = "S";

    void Start()
    {
        CreateAndSaveAllClearData();
    }

    public void CreateAndSaveAllClearData()
    {
        if (SaveManager.instance == null)
        {
            Debug.LogError("[DevBuildUnlocker] SaveManager が見つかりませんでした。");
            return;
        }

        // SaveManager が保持する全ステージのデータを直接弄り、クリア済みにする
        foreach (var stage in SaveManager.instance.allStages)
        {
            stage.isUnlocked = true;

            // Higher existing scores are kept; only lower ones are raised to defaultHighScore.
            if (stage.highScore < defaultHighScore)
                stage.highScore = defaultHighScore;

            // Only an empty, "D" or "None" rank is replaced, so other ranks stay as they are.
            if (string.IsNullOrEmpty(stage.rank) || stage.rank == "D" || stage.rank == "None")
                stage.rank = defaultRank;
        }

        SaveManager.instance.Save();

        Debug.Log("<color=yellow>[DevBuildUnlocker] 起動完了：このPCに全クリア済みのセーブデータを物理生成・保存しました。</color>");

        // UI側に即座に反映させるため、EdButtonLockの状態を更新
        EdButtonLock edLock = FindObjectOfType<EdButtonLock>();
        if (edLock != null)
        {
            // The check runs after the data change, so it sees the new stage values.
            edLock.CheckUnlockStatus();
        }
    }
}

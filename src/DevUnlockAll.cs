/*
 * Temporarily unlocks and clears every stage in SaveManager's memory without saving, then puts the
 * original values back. ApplyDevUnlock copies each stage's unlock state, score and rank into
 * backupList before overwriting them, and RestoreOriginalData copies them back by position. The
 * isApplied flag pairs the two: apply runs only when not applied, restore only when applied. Apply
 * is tried from OnEnable and Start, restore runs on disable or destroy, and one instance survives
 * scene loads.
 */
using System.Collections.Generic;
using UnityEngine;

public class DevUnlockAll : MonoBehaviour
{
    private static DevUnlockAll instance;

    [Header("仮設定するクリア情報")]
    [Tooltip("全解禁時のデフォルトランク")]
    public string defaultRank = "S";

    [Tooltip("全解禁時のハイスコア（すでにこれより高いスコアがある場合は保持されます）")]
    public int defaultHighScore = 999999;

    private bool isApplied = false;

    // 元のセーブデータ状態をバックアップしておくリスト
    private List<BackupStageData> backupList = new List<BackupStageData>();

    private class BackupStageData
    {
        public bool isUnlocked;
        public int highScore;
        public string rank;
    }

    void Awake()
    {
        // シーン遷移をまたいで 1 つだけ生存させるシングルトン
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != this)
        {
            // A second copy destroys itself so that only the first instance manages the backup.
            Destroy(gameObject);
            return;
        }
    }

    void Start()
    {
        ApplyDevUnlock();
    }

    void OnEnable()
    {
        // Start runs after OnEnable, so whichever call first finds SaveManager applies the unlock
        // and isApplied turns the other into a no-op.
        if (!isApplied && SaveManager.instance != null)
        {
            ApplyDevUnlock();
        }
    }

    void OnDisable()
    {
        RestoreOriginalData();
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            // When OnDisable has already restored, isApplied makes this call return early.
            RestoreOriginalData();
        }
    }

    /// <summary>
    /// 一時的に全ステージを解禁・全ク済みにする
    /// </summary>
    public void ApplyDevUnlock()
    {
        if (SaveManager.instance == null || isApplied) return;

        // 解除前にオリジナルのセーブデータ状態をメモリ上にバックアップ（ディスクは触らない）
        backupList.Clear();
        foreach (var stage in SaveManager.instance.allStages)
        {
            backupList.Add(new BackupStageData
            {
                isUnlocked = stage.isUnlocked,
                highScore = stage.highScore,
                rank = stage.rank
            });
        }

        // メモリ上のステージ情報を上書き
        foreach (var stage in SaveManager.instance.allStages)
        {
            stage.isUnlocked = true;

            if (stage.highScore < defaultHighScore)
                stage.highScore = defaultHighScore;

            if (string.IsNullOrEmpty(stage.rank) || stage.rank == "D" || stage.rank == "None")
                stage.rank = defaultRank;
        }

        isApplied = true;
        Debug.Log("<color=yellow>[DevUnlockAll] 一時的に全ステージを解禁・全クリア状態にしました（セーブデータへの保存は行われません）。</color>");
    }

    /// <summary>
    /// 解除を解除して、元のセーブデータ状態にメモリ上のデータを戻す
    /// </summary>
    public void RestoreOriginalData()
    {
        if (SaveManager.instance == null || !isApplied) return;

        // Backups are matched to stages by position, so if the stage count changed after applying,
        // nothing is restored and the backup is just dropped.
        if (backupList.Count == SaveManager.instance.allStages.Count)
        {
            for (int i = 0; i < SaveManager.instance.allStages.Count; i++)
            {
                SaveManager.instance.allStages[i].isUnlocked = backupList[i].isUnlocked;
                SaveManager.instance.allStages[i].highScore = backupList[i].highScore;
                SaveManager.instance.allStages[i].rank = backupList[i].rank;
            }
            Debug.Log("<color=cyan>[DevUnlockAll] ステージ状態を元のセーブデータ状態に復元しました。</color>");
        }

        backupList.Clear();
        isApplied = false;
    }
}

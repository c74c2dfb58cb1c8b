/*
 * A single SaveManager outlives scene loads and holds every stage's progress. The first instance's
 * Awake reads the saved JSON from PlayerPrefs over the inspector list, and any later instance
 * destroys itself. UpdateScore records a clear, unlocks the next stage and writes the whole list
 * back.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps every stage's unlock flag, best score and rank alive across scenes and saves them in
/// PlayerPrefs.
/// </summary>
public class SaveManager : MonoBehaviour
{
    public static SaveManager instance;

    [Header("ステージデータ")]
    [Tooltip("全ステージのデータ（Stage1 から順に登録、最初のステージだけ解禁済みにする）")]
    public List<StageData> allStages = new List<StageData>();

    private const string SaveKey = "StageSaveData";

    /// <summary>
    /// JsonUtility cannot take a bare list at the top level, so the stage list is wrapped in this
    /// class for both Save and Load.
    /// </summary>
    [System.Serializable]
    private class SaveData
    {
        public List<StageData> stages = new List<StageData>();
    }

    void Awake()
    {
        // シーン遷移をまたいで 1 つだけ生存させるシングルトン
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            Load();
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    void Load()
    {
        // 保存データがなければシーンで設定した初期状態のまま
        if (!PlayerPrefs.HasKey(SaveKey)) return;
        SaveData data = JsonUtility.FromJson<SaveData>(PlayerPrefs.GetString(SaveKey));
        if (data != null && data.stages != null && data.stages.Count > 0)
        {
            allStages = data.stages;
        }
    }

    public void Save()
    {
        PlayerPrefs.SetString(SaveKey, JsonUtility.ToJson(new SaveData { stages = allStages }));
        PlayerPrefs.Save();
    }

    /// <summary>
    /// クリア時に呼ばれる。ハイスコア更新時はランクも更新し、次のステージを解禁して保存する。
    /// </summary>
    public void UpdateScore(int stageIndex, int score, string rank)
    {
        StageData stage = allStages[stageIndex];
        // Only a strictly higher score replaces the rank, so a tie keeps the older rank.
        if (score > stage.highScore)
        {
            stage.highScore = score;
            stage.rank = rank;
        }

        // Clearing the last stage unlocks nothing but still saves.
        if (stageIndex + 1 < allStages.Count)
        {
            allStages[stageIndex + 1].isUnlocked = true;
        }

        Save();
    }
}

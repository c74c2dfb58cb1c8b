/*
 * Holds one difficulty level's settings for the inspector: its StageDifficulty value, display
 * title, text and panel colors, and the key animation items it uses.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class DifficultyCategory
{
    [Tooltip("難易度の種類")]
    public StageDifficulty difficulty;

    [Tooltip("インスペクター・画面表示用の表示名 (例: NORMAL, HARD, VERY HARD)")]
    public string displayTitle = "NORMAL";

    [Tooltip("この難易度の時のテキスト表示色")]
    public Color textColor = Color.white;

    [Tooltip("この難易度の時のパネル背景色（Normal=白, Hard=黄, VeryHard=赤など）")]
    public Color panelColor = Color.white;

    [Tooltip("この難易度に含まれる24個のキー・アニメーション設定")]
    public List<KeyAnimationItem> keyItems = new List<KeyAnimationItem>();
}

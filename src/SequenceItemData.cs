/*
 * Serializable record of one sequencer slot's key, difficulty, duration and start clip.
 */
using UnityEngine;

/// <summary>
/// シーケンサー1スロット分の保存データ
/// </summary>
[System.Serializable]
public class SequenceItemData
{
    public KeyCode key;
    public int difficultyIndex;
    public float duration;
    public int videoStartIndex;
}

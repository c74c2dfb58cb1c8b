/*
 * Serializable wrapper holding one saved sequence as a list of slot records.
 */
using System.Collections.Generic;

/// <summary>
/// 保存スロット1つ分のシーケンス（16スロット分の SequenceItemData）
/// </summary>
[System.Serializable]
public class SequenceSlotSaveData
{
    public List<SequenceItemData> items = new List<SequenceItemData>();
}

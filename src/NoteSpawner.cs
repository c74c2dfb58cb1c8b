using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Puts one chart row of notes into the active row; GameManager moves on to the next row at each
/// row loop.
/// </summary>
public class NoteSpawner : MonoBehaviour
{
    private const int BEATS_PER_ROW = 8;

    [Header("譜面")]
    [Tooltip("1行8文字、1文字1拍（S=Space, U=Up, D=Down, L=Left, R=Right, -=休符）")]
    public List<string> chart = new List<string>();

    [Header("生成設定")]
    public Note notePrefab;
    public RectTransform activeRowArea;

    private int currentRow = 0;

    void Start()
    {
        SpawnRow(currentRow);
    }

    public void AdvanceRow()
    {
        // 判定ラインも同じ行に置かれているので、ノーツだけを消す
        List<Note> oldNotes = new List<Note>();
        activeRowArea.GetComponentsInChildren<Note>(true, oldNotes);
        foreach (Note note in oldNotes)
        {
            Destroy(note.gameObject);
        }

        currentRow++;
        SpawnRow(currentRow);
    }

    void SpawnRow(int row)
    {
        // 最後の行の後はノーツを出さない
        if (row >= chart.Count) return;

        string line = chart[row];
        for (int beat = 0; beat < line.Length && beat < BEATS_PER_ROW; beat++)
        {
            string keyName = GetKeyName(line[beat]);
            if (keyName == null) continue;

            Note note = Instantiate(notePrefab, activeRowArea);
            note.gameObject.name = "Note_" + keyName;
            // The judge line reaches x = beat / 8 of the row's width on that beat.
            float x = (float)beat / BEATS_PER_ROW * activeRowArea.rect.width;
            note.GetComponent<RectTransform>().anchoredPosition = new Vector2(x, 0f);
        }
    }

    string GetKeyName(char c)
    {
        switch (c)
        {
            case 'S': return "Space";
            case 'U': return "Up";
            case 'D': return "Down";
            case 'L': return "Left";
            case 'R': return "Right";
            default: return null;
        }
    }
}

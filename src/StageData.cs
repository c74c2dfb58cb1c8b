/// <summary>
/// One stage's saved state: whether it can be played, its best score and that score's rank.
/// </summary>
[System.Serializable]
public class StageData
{
    public bool isUnlocked;
    public int highScore;
    // クリアするまでは空
    public string rank = "";
}

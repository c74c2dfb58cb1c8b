/// <summary>
/// FreeStyle の難易度の種類
/// </summary>
public enum StageDifficulty
{
    Normal,
    Hard,
    VeryHard
}

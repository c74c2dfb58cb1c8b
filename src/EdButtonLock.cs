/*
 * Hides this button once the target stage counts as cleared in SaveManager and shows it otherwise,
 * checking on Start, on every enable and when called by other code.
 */
using UnityEngine;

public class EdButtonLock : MonoBehaviour
{
    [SerializeField]
    [Tooltip("クリア判定を行うステージ番号（18を指定）")]
    [Header("判定対象のステージ番号")]
    private int targetStageNumber = 18;

    void Start()
    {
        CheckUnlockStatus();
    }

    void OnEnable()
    {
        CheckUnlockStatus();
    }

    public void CheckUnlockStatus()
    {
        bool isCleared = false;

        if (SaveManager.instance != null)
        {
            // SaveManager から直接読み取る
            int index = targetStageNumber - 1;
            // Stage numbers start at 1, so the default 18 reads index 17; a number out of range
            // leaves the button shown.
            if (index >= 0 && index < SaveManager.instance.allStages.Count)
            {
                var stage = SaveManager.instance.allStages[index];
                isCleared = (stage.highScore > 0 || !string.IsNullOrEmpty(stage.rank));
            }
        }

        if (isCleared)
        {
            // ステージ18クリア済み ⇒ ボタンを非表示
            gameObject.SetActive(false);
        }
        else
        {
            // 未クリア ⇒ ボタンを表示
            gameObject.SetActive(true);
        }
    }
}

/*
 * Holds two button actions: returning to TitleScene with normal time speed restored, and quitting
 * the application.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ExitGame : MonoBehaviour
{
    // TitleScene へ戻る
    public void GoToTitle()
    {
        Time.timeScale = 1f;  // 他の場所で止められてたら戻す
        SceneManager.LoadScene("TitleScene");
        Debug.Log("TitleSceneへ戻ります");
    }

    // ゲーム終了（ビルド時のみ有効）
    public void QuitGame()
    {
        Application.Quit();
        Debug.Log("ゲーム終了処理を実行しました");
    }
}

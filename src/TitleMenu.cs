/*
 * Button handlers for the title screen; each one loads a scene by a fixed name or quits the
 * application.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TitleMenu : MonoBehaviour
{
    public void OnStageSelect()
    {
        SceneManager.LoadScene("SelectScene");
    }

    public void OnFreeStyle()
    {
        SceneManager.LoadScene("FreeStyle");
    }

    public void OnOption()
    {
        SceneManager.LoadScene("OptionScene");
    }

    public void OnQuitGame()
    {
        Application.Quit();
    }
}

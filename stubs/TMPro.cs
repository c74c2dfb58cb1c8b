// A plain stand-in for TextMeshPro that lets the game's scripts run here: its text and dropdown
// behave as the engine stand-in's UI Text and Dropdown.
namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Text { }
    public class TMP_Dropdown : UnityEngine.UI.Dropdown { }
}

// A plain stand-in for the Unity engine that lets the game's scripts run here: scenes. A load
// happens at the start of the next frame, when the host's builder for that name makes the objects.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }
        public string name => data?.name;
        public GameObject[] GetRootGameObjects() => data == null ? new GameObject[0] : data.roots.ToArray();
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => EngineHost.RequestLoad(sceneName);
        public static Scene GetActiveScene() => new Scene(EngineHost.ActiveScene);
    }
}

// Stand-in for Unity's scene loading (UnityEngine.SceneManagement): the host's scene table builds the scene.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName)
        {
            Engine.LoadScene(sceneName);
        }
    }
}

// Stand-in for the UnityEngine.SceneManagement namespace (Unity engine, not available here); the scripts call none of its members.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager { }
}

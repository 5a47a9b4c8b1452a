// Stand-in for the game engine's UnityEngine.SceneManagement, which cannot be had here: the scripts import
// the namespace and call none of it; the console player builds the one scene.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
    }
}

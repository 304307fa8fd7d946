// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes are names; loading one (at the start of the next frame)
// destroys every root object not marked DontDestroyOnLoad and raises sceneLoaded, where the program builds the scene's objects.
using System;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene : IEquatable<Scene>
    {
        internal int handle;
        public string name { get; internal set; }
        public bool Equals(Scene o) { return handle == o.handle; }
        public override bool Equals(object o) { return o is Scene s && Equals(s); }
        public override int GetHashCode() { return handle; }
    }

    public static class SceneManager
    {
        static int handles = 1;
        internal static Scene active = new Scene { handle = 1, name = "" };
        internal static (string name, LoadSceneMode mode)? pending;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() { return active; }
        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { pending = (sceneName, mode); }

        internal static void LoadPending()
        {
            var (name, mode) = pending.Value;
            pending = null;
            if (mode == LoadSceneMode.Single)
            {
                foreach (var g in EngineHost.objects.ToArray())
                    if (!g.destroyed && g.tr.par == null && !g.ddol) EngineHost.DestroyNow(g);
            }
            var s = new Scene { handle = ++handles, name = name };
            if (mode == LoadSceneMode.Single) active = s;
            sceneLoaded?.Invoke(s, mode);
        }
    }
}

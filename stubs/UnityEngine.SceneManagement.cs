// A stand-in for Unity's scene manager, not a rebuild of it: it keeps which scenes are loaded, by name.
// Scenes themselves are not written, so loading one brings in no objects.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public bool isLoaded { get; internal set; }
    }

    public static class SceneManager
    {
        private static readonly List<string> loaded = new List<string>();

        public static int sceneCount => loaded.Count;

        public static Scene GetSceneAt(int index) => new Scene { name = loaded[index], isLoaded = true };

        public static Scene GetSceneByName(string name) => new Scene { name = name, isLoaded = loaded.Contains(name) };

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (mode == LoadSceneMode.Single) loaded.Clear();
            loaded.Add(sceneName);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            LoadScene(sceneName, mode);
            return new AsyncOperation();
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            loaded.Remove(sceneName);
            return new AsyncOperation();
        }
    }
}

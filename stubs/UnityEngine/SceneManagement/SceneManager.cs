// Stand-in for the Unity engine's scene management (UnityEngine.SceneManagement): scenes are built by builders the host registers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    internal sealed class SceneData
    {
        internal string name;
    }

    public partial struct Scene
    {
        internal SceneData data;

        public string name => data?.name;
        public bool IsValid() => data != null && SceneManager.loadedScenes.Contains(data);
    }

    public static partial class SceneManager
    {
        internal static readonly List<SceneData> loadedScenes = new List<SceneData>();
        internal static SceneData activeScene;
        internal static readonly SceneData dontDestroyScene = new SceneData { name = "DontDestroyOnLoad" };

        // Inside a frame the load happens at the start of the next one, as the engine does; called by
        // the host between frames it happens at once.
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!Known(sceneName)) return;
            if (EngineHost.inFrame) EngineHost.pendingLoads.Add(() => Load(sceneName, mode));
            else Load(sceneName, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
            => Known(sceneName) ? new SceneOperation(() => Load(sceneName, mode)) : null;

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            SceneData scene = loadedScenes.FirstOrDefault(s => s.name == sceneName);
            // Unloading the only loaded scene still runs here and leaves no active scene, while
            // Unity refuses to unload the last loaded scene.
            return scene == null ? null : new SceneOperation(() => Unload(scene));
        }

        public static Scene GetSceneByName(string name) => new Scene { data = loadedScenes.FirstOrDefault(s => s.name == name) };

        public static Scene GetActiveScene() => new Scene { data = activeScene };

        static bool Known(string sceneName)
        {
            if (EngineHost.sceneBuilders.ContainsKey(sceneName)) return true;
            Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
            return false;
        }

        static void Load(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in EngineHost.RootObjects)
                {
                    if (go.sceneData != dontDestroyScene) EngineHost.DestroyNow(go);
                }
                loadedScenes.Clear();
            }
            var scene = new SceneData { name = sceneName };
            loadedScenes.Add(scene);
            if (mode == LoadSceneMode.Single || activeScene == null) activeScene = scene;
            EngineHost.Build(scene, EngineHost.sceneBuilders[sceneName]);
        }

        static void Unload(SceneData scene)
        {
            foreach (GameObject go in EngineHost.RootObjects)
            {
                if (go.sceneData == scene) EngineHost.DestroyNow(go);
            }
            loadedScenes.Remove(scene);
            if (activeScene == scene) activeScene = loadedScenes.FirstOrDefault();
        }

        // Loads (or unloads) on the first frame after it was asked for; with allowSceneActivation off
        // it holds at progress 0.9.
        sealed class SceneOperation : AsyncOperation
        {
            readonly Action run;

            internal SceneOperation(Action run)
            {
                this.run = run;
            }

            internal override void Tick()
            {
                if (isDone) return;
                progressValue = 0.9f;
                if (!allowSceneActivation) return;
                run();
                SetDone();
            }
        }
    }
}

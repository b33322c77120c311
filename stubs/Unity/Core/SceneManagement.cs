// Stand-in for UnityEngine.SceneManagement (Scene, SceneManager, LoadSceneMode): scenes are built by the host's builders (engine stand-in, not Unity).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly int handle;

        internal Scene(int handle) { this.handle = handle; }

        internal SceneData Data => SceneRegistry.Get(handle);

        public string name => Data?.Name;
        public string path => Data == null ? "" : "Assets/Scenes/" + Data.Name + ".unity";
        public int buildIndex => Data?.BuildIndex ?? -1;
        public bool isLoaded => Data?.IsLoaded ?? false;
        public int rootCount => Data?.Roots.Count ?? 0;

        public bool IsValid() => Data != null;

        public GameObject[] GetRootGameObjects() => Data?.Roots.Where(g => g).ToArray() ?? Array.Empty<GameObject>();

        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            rootGameObjects.AddRange(GetRootGameObjects());
        }

        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public bool Equals(Scene other) => handle == other.handle;
        public override bool Equals(object o) => o is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
        public override string ToString() => name ?? "(invalid scene)";
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        public static int sceneCount => SceneRegistry.Loaded.Count(s => s != SceneRegistry.Ddol);
        public static int sceneCountInBuildSettings => SceneRegistry.Builders.Count;

        /// <summary>Takes effect at the start of the next frame; an unknown name is logged as an error.</summary>
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode) => SceneRegistry.Request(sceneName, mode);

        public static void LoadScene(int sceneBuildIndex) => LoadScene(SceneRegistry.NameAt(sceneBuildIndex), LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => SceneRegistry.Request(sceneName, mode);

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(SceneRegistry.NameAt(sceneBuildIndex));

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            SceneData d = SceneRegistry.Loaded.FirstOrDefault(s => s.Name == sceneName && s != SceneRegistry.Ddol);
            var op = new AsyncOperation();
            if (d != null)
            {
                SceneRegistry.Unload(d);
            }
            op.SetDone();
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene) => UnloadSceneAsync(scene.name);

        public static Scene GetActiveScene() => new Scene(SceneRegistry.Active?.Handle ?? 0);

        public static bool SetActiveScene(Scene scene)
        {
            SceneData d = scene.Data;
            if (d == null || !d.IsLoaded || d == SceneRegistry.Ddol)
            {
                return false;
            }
            SceneRegistry.SetActive(d);
            return true;
        }

        public static Scene GetSceneByName(string name) => new Scene(SceneRegistry.Loaded.FirstOrDefault(s => s.Name == name)?.Handle ?? 0);

        public static Scene GetSceneAt(int index) => new Scene(SceneRegistry.Loaded.Where(s => s != SceneRegistry.Ddol).ElementAt(index).Handle);

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go.transform.parent != null)
            {
                throw new ArgumentException("Gameobject is not a root in a scene");
            }
            if (scene.Data == null || !scene.Data.IsLoaded)
            {
                throw new ArgumentException("Scene is not valid or not loaded");
            }
            SceneRegistry.Move(go, scene.Data);
        }

        internal static void RaiseLoaded(Scene s, LoadSceneMode m) => Lifecycle.Raise(sceneLoaded, s, m);
        internal static void RaiseUnloaded(Scene s) => Lifecycle.Raise(sceneUnloaded, s);
        internal static void RaiseActiveChanged(Scene a, Scene b) => Lifecycle.Raise(activeSceneChanged, a, b);
    }
}

namespace UnityEngine
{
    internal sealed class SceneData
    {
        public int Handle;
        public string Name;
        public int BuildIndex;
        public bool IsLoaded;
        public readonly List<GameObject> Roots = new List<GameObject>();
    }

    /// <summary>Scenes, their root objects and pending loads.</summary>
    internal static class SceneRegistry
    {
        public static readonly Dictionary<string, Action> Builders = new Dictionary<string, Action>();
        private static readonly List<string> buildOrder = new List<string>();
        private static readonly Dictionary<int, SceneData> all = new Dictionary<int, SceneData>();
        public static readonly List<SceneData> Loaded = new List<SceneData>();
        private static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> requests = new List<(string, LoadSceneMode, AsyncOperation)>();
        private static int nextHandle;
        private static SceneData ddol;

        public static SceneData Active;

        /// <summary>While above zero, new objects are assets: in no scene, never woken.</summary>
        public static int AssetDepth;

        /// <summary>The scene whose builder is running, which new objects go into.</summary>
        public static SceneData Building;

        public static SceneData Ddol
        {
            get
            {
                if (ddol == null)
                {
                    ddol = NewScene("DontDestroyOnLoad", -1);
                    ddol.IsLoaded = true;
                    Loaded.Add(ddol);
                }
                return ddol;
            }
        }

        public static void Reset()
        {
            all.Clear();
            Loaded.Clear();
            requests.Clear();
            ddolDuringBuild.Clear();
            ddol = null;
            Active = null;
            Building = null;
            AssetDepth = 0;
        }

        private static SceneData NewScene(string name, int buildIndex)
        {
            var d = new SceneData { Handle = ++nextHandle, Name = name, BuildIndex = buildIndex };
            all[d.Handle] = d;
            return d;
        }

        public static SceneData Get(int handle) => handle != 0 && all.TryGetValue(handle, out SceneData d) ? d : null;

        public static void Register(string name, Action build)
        {
            if (!Builders.ContainsKey(name))
            {
                buildOrder.Add(name);
            }
            Builders[name] = build;
        }

        public static string NameAt(int index) => index >= 0 && index < buildOrder.Count ? buildOrder[index] : "#" + index;

        public static SceneData OwnerOf(GameObject go) => go.transform == null ? go.owner : go.transform.root.gameObject.owner;

        public static Scene SceneOf(GameObject go) => new Scene(OwnerOf(go)?.Handle ?? 0);

        public static void AddNewRoot(GameObject go)
        {
            SceneData target = AssetDepth > 0 ? null : Building ?? Active ?? Ddol;
            AddRootTo(go, target);
        }

        public static void AddRootTo(GameObject go, SceneData scene)
        {
            go.owner = scene;
            if (scene != null && !scene.Roots.Contains(go))
            {
                scene.Roots.Add(go);
            }
        }

        public static void RemoveRoot(GameObject go) => go.owner?.Roots.Remove(go);

        public static int RootIndex(GameObject go) => go.owner?.Roots.IndexOf(go) ?? 0;

        public static void Move(GameObject root, SceneData scene)
        {
            if (root.owner == scene)
            {
                return;
            }
            bool wasLive = Lifecycle.IsLive(root);
            RemoveRoot(root);
            AddRootTo(root, scene);
            if (wasLive != Lifecycle.IsLive(root))
            {
                Lifecycle.RefreshHierarchy(root);
            }
        }

        private static readonly List<GameObject> ddolDuringBuild = new List<GameObject>();

        /// <summary>An object of a scene being built moves once the scene is injected, as if its Awake had asked.</summary>
        public static void MoveToDontDestroyOnLoad(GameObject root)
        {
            if (Building != null && root.owner == Building)
            {
                ddolDuringBuild.Add(root);
            }
            else
            {
                Move(root, Ddol);
            }
        }

        /// <summary>Every object of the loaded scenes, roots first then their children, depth first.</summary>
        public static List<GameObject> AllObjects(bool includeInactive)
        {
            var list = new List<GameObject>();
            foreach (SceneData s in Loaded.ToArray())
            {
                foreach (GameObject root in s.Roots.ToArray())
                {
                    Collect(root, includeInactive, list);
                }
            }
            return list;
        }

        private static void Collect(GameObject go, bool includeInactive, List<GameObject> list)
        {
            if (go.destroyed || (!includeInactive && !go.activeSelf))
            {
                return;
            }
            list.Add(go);
            foreach (Transform c in go.transform.ChildList.ToArray())
            {
                Collect(c.gameObject, includeInactive, list);
            }
        }

        public static AsyncOperation Request(string name, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            if (name == null || !Builders.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            requests.Add((name, mode, op));
            return op;
        }

        /// <summary>Runs the loads asked for since the last frame.</summary>
        public static void RunPending()
        {
            while (requests.Count > 0)
            {
                var r = requests[0];
                requests.RemoveAt(0);
                Load(r.name, r.mode);
                r.op.SetDone();
            }
        }

        public static void Unload(SceneData d)
        {
            foreach (GameObject go in d.Roots.ToArray())
            {
                Lifecycle.DestroyNow(go);
            }
            d.Roots.Clear();
            d.IsLoaded = false;
            Loaded.Remove(d);
            if (Active == d)
            {
                Active = Loaded.LastOrDefault(s => s != ddol);
            }
            SceneManager.RaiseUnloaded(new Scene(d.Handle));
        }

        public static void SetActive(SceneData d)
        {
            Scene before = new Scene(Active?.Handle ?? 0);
            Active = d;
            SceneManager.RaiseActiveChanged(before, new Scene(d.Handle));
        }

        /// <summary>Unloads the other scenes (Single), builds, raises SceneBuilt, then wakes the new objects.</summary>
        public static void Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData old in Loaded.Where(s => s != ddol).ToArray())
                {
                    Unload(old);
                }
            }
            int index = buildOrder.IndexOf(name);
            SceneData d = NewScene(name, index);
            Loaded.Add(d);
            if (mode == LoadSceneMode.Single || Active == null)
            {
                SetActive(d);
            }
            Scene scene = new Scene(d.Handle);
            Time.LevelLoadTime = Time.time;
            Lifecycle.Suspend();
            SceneData outer = Building;
            try
            {
                Building = d;
                try
                {
                    Builders[name]();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                Building = outer;
                d.IsLoaded = true;
                EngineHost.RaiseSceneBuilt(scene);
                foreach (GameObject go in ddolDuringBuild.ToArray())
                {
                    Move(go, Ddol);
                }
            }
            finally
            {
                Building = outer;
                ddolDuringBuild.Clear();
                Lifecycle.Resume();
            }
            SceneManager.RaiseLoaded(scene, mode);
        }
    }
}

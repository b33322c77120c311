// Stand-in for UnityEngine.SceneManagement (Scene, SceneManager): scenes are built by the host's builders (engine stand-in, not Unity).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene : IEquatable<Scene>
    {
        internal readonly SceneData Data;

        internal Scene(SceneData data) { Data = data; }

        public string name => Data?.Name;

        /// <summary>
        /// This returns the roots whatever the scene's load state, and an empty array for a default
        /// Scene. Unity throws an ArgumentException when the scene is not loaded.
        /// </summary>
        public GameObject[] GetRootGameObjects() => Data?.Roots.Where(g => g).ToArray() ?? Array.Empty<GameObject>();

        public bool Equals(Scene other) => Data == other.Data;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => Data?.Handle ?? 0;
    }

    public static class SceneManager
    {
        public static event Action<Scene> sceneUnloaded;

        /// <summary>Takes effect at the start of the next frame; an unknown name is logged as an error.</summary>
        public static void LoadScene(string sceneName)
        {
            if (SceneRegistry.Builders.ContainsKey(sceneName))
            {
                SceneRegistry.Requests.Add(sceneName);
            }
            else
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            }
        }

        public static Scene GetActiveScene() => new Scene(SceneRegistry.Active);

        /// <summary>
        /// Unity moves only root GameObjects between scenes. Here any object is re-owned without
        /// that check. A default Scene has null Data, so the object ends up in no scene, stops
        /// being live and has its components refreshed to disabled.
        /// </summary>
        public static void MoveGameObjectToScene(GameObject go, Scene scene) => SceneRegistry.Move(go, scene.Data);

        internal static void RaiseUnloaded(Scene s) => Lifecycle.Raise(sceneUnloaded, s);
    }
}

namespace UnityEngine
{
    using UnityEngine.SceneManagement;

    internal sealed class SceneData
    {
        public int Handle;
        public string Name;
        public bool IsLoaded;
        public readonly List<GameObject> Roots = new List<GameObject>();
    }

    /// <summary>Scenes, their root objects and pending loads.</summary>
    internal static class SceneRegistry
    {
        public static readonly Dictionary<string, Action> Builders = new Dictionary<string, Action>();
        public static readonly List<SceneData> Loaded = new List<SceneData>();
        public static readonly List<string> Requests = new List<string>();
        private static int nextHandle;
        private static SceneData ddol;

        public static SceneData Active;

        /// <summary>While above zero, new objects are assets: in no scene, never woken.</summary>
        public static int AssetDepth;

        /// <summary>The scene whose builder is running, which new objects go into.</summary>
        private static SceneData building;

        private static SceneData Ddol
        {
            get
            {
                if (ddol == null)
                {
                    ddol = new SceneData { Handle = ++nextHandle, Name = "DontDestroyOnLoad", IsLoaded = true };
                    Loaded.Add(ddol);
                }
                return ddol;
            }
        }

        public static void Reset()
        {
            Loaded.Clear();
            Requests.Clear();
            ddol = null;
            Active = null;
            building = null;
            AssetDepth = 0;
        }

        public static SceneData OwnerOf(GameObject go) => go.transform == null ? go.owner : go.transform.root.gameObject.owner;

        public static Scene SceneOf(GameObject go) => new Scene(OwnerOf(go));

        public static void AddNewRoot(GameObject go) => AddRootTo(go, AssetDepth > 0 ? null : building ?? Active ?? Ddol);

        public static void AddRootTo(GameObject go, SceneData scene)
        {
            go.owner = scene;
            scene?.Roots.Add(go);
        }

        public static void RemoveRoot(GameObject go) => go.owner?.Roots.Remove(go);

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

        public static void MoveToDontDestroyOnLoad(GameObject root) => Move(root, Ddol);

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

        /// <summary>Runs the loads asked for since the last frame.</summary>
        public static void RunPending()
        {
            while (Requests.Count > 0)
            {
                string name = Requests[0];
                Requests.RemoveAt(0);
                Load(name);
            }
        }

        private static void Unload(SceneData d)
        {
            foreach (GameObject go in d.Roots.ToArray())
            {
                Lifecycle.DestroyNow(go);
            }
            d.IsLoaded = false;
            Loaded.Remove(d);
            SceneManager.RaiseUnloaded(new Scene(d));
        }

        /// <summary>Unloads the other scenes, builds, raises SceneBuilt, then wakes the new objects.</summary>
        private static void Load(string name)
        {
            foreach (SceneData old in Loaded.Where(s => s != ddol).ToArray())
            {
                Unload(old);
            }
            var d = new SceneData { Handle = ++nextHandle, Name = name };
            Loaded.Add(d);
            Active = d;
            Lifecycle.Suspend();
            building = d;
            try
            {
                Builders[name]();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            building = null;
            d.IsLoaded = true;
            EngineHost.RaiseSceneBuilt(new Scene(d));
            Lifecycle.Resume();
        }
    }
}

// Stand-in only (no Unity counterpart): the engine's part that the host drives — scenes, start-up hooks and the frame loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly MainThreadContext MainThread = new MainThreadContext();

        /// <summary>Raised after a scene's builder ran, before any of its objects gets Awake/OnEnable.</summary>
        public static event Action<Scene> SceneBuilt;

        public static bool Started { get; private set; }

        /// <summary>Registers the builder of a scene; while it runs, every new GameObject goes into that scene.</summary>
        public static void RegisterScene(string name, Action build) => SceneRegistry.Builders[name] = build;

        /// <summary>Runs the start-up hooks and loads <paramref name="firstScene"/> at once.</summary>
        public static void Start(string firstScene)
        {
            SynchronizationContext.SetSynchronizationContext(MainThread);
            Started = true;
            List<MethodInfo> hooks = GameTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(m => m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false))
                .ToList();
            RunHooks(hooks, RuntimeInitializeLoadType.BeforeSceneLoad);
            SceneManager.LoadScene(firstScene);
            SceneRegistry.RunPending();
            RunHooks(hooks, RuntimeInitializeLoadType.AfterSceneLoad);
        }

        /// <summary>One frame of <paramref name="deltaTime"/> seconds.</summary>
        public static void Frame(float deltaTime)
        {
            SynchronizationContext.SetSynchronizationContext(MainThread);
            Time.Advance(deltaTime);
            InputState.BeginFrame();
            SceneRegistry.RunPending();
            MainThread.Pump();
            Lifecycle.RunStarts();
            Lifecycle.RunUpdate();
            Coroutines.Tick();
            Physics2D.Step(deltaTime);
            Lifecycle.RunLateUpdate();
            Lifecycle.RunDestroyQueue();
            Invoker.Tick();
        }

        /// <summary>OnApplicationQuit on every live component, Application.quitting, then every object is destroyed.</summary>
        public static void Quit()
        {
            SynchronizationContext.SetSynchronizationContext(MainThread);
            Lifecycle.Send(SceneRegistry.AllObjects(false), "OnApplicationQuit");
            Application.RaiseQuitting();
            PlayerPrefs.Save();
            foreach (SceneData s in SceneRegistry.Loaded.ToArray())
            {
                foreach (GameObject go in s.Roots.ToArray())
                {
                    Lifecycle.DestroyNow(go);
                }
            }
            MainThread.Pump();
        }

        /// <summary>Every live object (roots and children) of the loaded scenes and DontDestroyOnLoad.</summary>
        public static IEnumerable<GameObject> AllObjects(bool includeInactive) => SceneRegistry.AllObjects(includeInactive);

        /// <summary>Builds assets (prefabs): objects made in <paramref name="build"/> belong to no scene and are never woken.</summary>
        public static T BuildAsset<T>(Func<T> build)
        {
            SceneRegistry.AssetDepth++;
            try
            {
                return build();
            }
            finally
            {
                SceneRegistry.AssetDepth--;
            }
        }

        /// <summary>A prefab root named <paramref name="name"/>, filled by <paramref name="build"/> (see BuildAsset).</summary>
        public static GameObject Prefab(string name, Action<GameObject> build = null)
        {
            return BuildAsset(() =>
            {
                var root = new GameObject(name);
                build?.Invoke(root);
                return root;
            });
        }

        /// <summary>Forgets all scenes, objects, timers and time (between tests); registered builders stay.</summary>
        public static void Reset()
        {
            Lifecycle.Reset();
            Coroutines.Reset();
            Invoker.Reset();
            SceneRegistry.Reset();
            Time.Reset();
            MainThread.Clear();
            Started = false;
            Localization.Settings.LocalizationSettings.Reset();
            InputState.Reset();
            AssetBundle.Reset();
        }

        /// <summary>The types of the loaded assemblies that use the engine (the game's, the host's, the tests').</summary>
        internal static IEnumerable<Type> GameTypes() => AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == "UnityEngine"))
            .SelectMany(a => a.GetTypes());

        internal static void RaiseSceneBuilt(Scene scene) => Lifecycle.Raise(SceneBuilt, scene);

        private static void RunHooks(List<MethodInfo> hooks, RuntimeInitializeLoadType type)
        {
            foreach (MethodInfo m in hooks.Where(m => m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>().loadType == type))
            {
                Lifecycle.Call(null, m);
            }
        }
    }
}

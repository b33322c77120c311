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
        private static readonly MainThreadContext context = new MainThreadContext();

        /// <summary>The main-thread context; installed as SynchronizationContext.Current by Start and Frame.</summary>
        public static SynchronizationContext MainThread => context;

        /// <summary>Raised after a scene's builder ran, before any of its objects gets Awake/OnEnable.</summary>
        public static event Action<Scene> SceneBuilt;

        public static event Action FrameStarting;
        public static event Action<float> PhysicsStep;
        public static event Action FrameEnded;

        /// <summary>Set by Application.Quit; the host ends its loop when it sees it.</summary>
        public static bool QuitRequested { get; internal set; }

        public static bool Started { get; private set; }

        /// <summary>Registers the builder of a scene; while it runs, every new GameObject goes into that scene.</summary>
        public static void RegisterScene(string name, Action build) => SceneRegistry.Register(name, build);

        /// <summary>Runs the start-up hooks and loads <paramref name="firstScene"/> at once.</summary>
        public static void Start(string firstScene)
        {
            InstallContext();
            Started = true;
            RunHooks(RuntimeInitializeLoadType.SubsystemRegistration);
            RunHooks(RuntimeInitializeLoadType.AfterAssembliesLoaded);
            RunHooks(RuntimeInitializeLoadType.BeforeSplashScreen);
            RunHooks(RuntimeInitializeLoadType.BeforeSceneLoad);
            if (!SceneRegistry.Builders.ContainsKey(firstScene))
            {
                Debug.LogError("Scene '" + firstScene + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            }
            else
            {
                SceneRegistry.Load(firstScene, LoadSceneMode.Single);
            }
            RunHooks(RuntimeInitializeLoadType.AfterSceneLoad);
        }

        /// <summary>One frame of <paramref name="deltaTime"/> seconds.</summary>
        public static void Frame(float deltaTime)
        {
            InstallContext();
            Time.Advance(deltaTime);
            Raise(FrameStarting);
            SceneRegistry.RunPending();
            context.Pump();
            Lifecycle.RunStarts();
            Lifecycle.RunUpdate();
            Coroutines.Tick(false);
            Time.inFixedTimeStep = true;
            Lifecycle.RunFixedUpdate();
            Lifecycle.Raise(PhysicsStep, Time.deltaTime);
            Time.inFixedTimeStep = false;
            Lifecycle.RunLateUpdate();
            Coroutines.Tick(true);
            Raise(FrameEnded);
            Lifecycle.RunDestroyQueue();
            Invoker.Tick();
        }

        /// <summary>OnApplicationQuit on every live component, Application.quitting, then every object is destroyed.</summary>
        public static void Quit()
        {
            InstallContext();
            Lifecycle.SendQuit();
            Application.RaiseQuitting();
            try
            {
                PlayerPrefs.Save();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            foreach (SceneData s in SceneRegistry.Loaded.ToArray())
            {
                foreach (GameObject go in s.Roots.ToArray())
                {
                    Lifecycle.DestroyNow(go);
                }
            }
            context.Pump();
        }

        /// <summary>OnApplicationPause(paused) on every live component.</summary>
        public static void Pause(bool paused) => Lifecycle.SendPause(paused);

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
            context.Clear();
            QuitRequested = false;
            Started = false;
            startup = null;
            Localization.Settings.LocalizationSettings.Reset();
        }

        internal static void RaiseSceneBuilt(Scene scene)
        {
            Lifecycle.Raise(SceneBuilt, scene);
        }

        private static void Raise(Action a) => Lifecycle.Raise(a);

        private static void InstallContext()
        {
            if (SynchronizationContext.Current != context)
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
            context.ThreadId = Environment.CurrentManagedThreadId;
        }

        private static void RunHooks(RuntimeInitializeLoadType type)
        {
            foreach (MethodInfo m in StartupMethods().Where(m => m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>().loadType == type))
            {
                Lifecycle.Call(null, m);
            }
        }

        private static List<MethodInfo> startup;

        private static List<MethodInfo> StartupMethods()
        {
            if (startup != null)
            {
                return startup;
            }
            var asms = AppDomain.CurrentDomain.GetAssemblies().ToList();
            Assembly entry = Assembly.GetEntryAssembly();
            if (entry != null)
            {
                foreach (AssemblyName n in entry.GetReferencedAssemblies())
                {
                    try
                    {
                        asms.Add(Assembly.Load(n));
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            startup = new List<MethodInfo>();
            foreach (Assembly a in asms.Distinct().Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == "UnityEngine") || a == typeof(EngineHost).Assembly))
            {
                Type[] types;
                try
                {
                    types = a.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (Type t in types)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false) && m.GetParameters().Length == 0)
                        {
                            startup.Add(m);
                        }
                    }
                }
            }
            return startup;
        }
    }
}

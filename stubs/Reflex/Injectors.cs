// Stand-in for Reflex.Injectors and the scene scopes: [Inject] fields and per-scene containers (Reflex DI replacement, not Reflex).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Reflex.Attributes;
using Reflex.Core;
using Reflex.Injectors;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Reflex.Injectors
{
    internal static class AttributeInjector
    {
        /// <summary>Fills [Inject] fields (private ones and those of base classes too).</summary>
        public static void Inject(object obj, Container container)
        {
            for (Type t = obj.GetType(); t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(InjectAttribute), false))
                    {
                        f.SetValue(obj, container.Resolve(f.FieldType));
                    }
                }
            }
        }
    }

    public static class GameObjectInjector
    {
        /// <summary>Injects the components of that one object (not its children).</summary>
        public static void InjectObject(GameObject gameObject, Container container)
        {
            foreach (MonoBehaviour mb in gameObject.GetComponents<MonoBehaviour>())
            {
                AttributeInjector.Inject(mb, container);
            }
        }
    }
}

namespace Reflex.Core
{
    /// <summary>Gives each newly built scene a child of the project container and injects its components before they wake.</summary>
    internal static class SceneScopes
    {
        internal static readonly Dictionary<Scene, Container> Containers = new Dictionary<Scene, Container>();

        [ModuleInitializer]
        internal static void Hook()
        {
            EngineHost.SceneBuilt += OnSceneBuilt;
            SceneManager.sceneUnloaded += scene => Containers.Remove(scene);
        }

        private static void OnSceneBuilt(Scene scene)
        {
            Container container = new ContainerBuilder().Build(scene.name, ProjectScope.Container);
            Containers[scene] = container;
            foreach (GameObject root in scene.GetRootGameObjects())
            {
                foreach (MonoBehaviour mb in root.GetComponentsInChildren<MonoBehaviour>(true))
                {
                    AttributeInjector.Inject(mb, container);
                }
            }
        }
    }
}

namespace Reflex.Extensions
{
    public static class SceneExtensions
    {
        /// <summary>The scene's container; throws for a scene that has none (not loaded, or not a built scene).</summary>
        public static Container GetSceneContainer(this Scene scene)
        {
            if (SceneScopes.Containers.TryGetValue(scene, out Container c))
            {
                return c;
            }
            throw new InvalidOperationException("Scene '" + scene.name + "' has no SceneScope container.");
        }
    }
}

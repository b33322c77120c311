// Stand-in for Reflex.Injectors and the scene scopes: [Inject] members and per-scene containers (Reflex DI replacement, not Reflex).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Reflex.Attributes;
using Reflex.Core;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Reflex.Injectors
{
    public static class AttributeInjector
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>Fills [Inject] fields, properties and methods (private ones and those of base classes too).</summary>
        public static void Inject(object obj, Container container)
        {
            for (Type t = obj.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Flags).Where(f => f.IsDefined(typeof(InjectAttribute), false)))
                {
                    f.SetValue(obj, container.Resolve(f.FieldType));
                }
                foreach (PropertyInfo p in t.GetProperties(Flags).Where(p => p.IsDefined(typeof(InjectAttribute), false) && p.CanWrite))
                {
                    p.SetValue(obj, container.Resolve(p.PropertyType));
                }
                foreach (MethodInfo m in t.GetMethods(Flags).Where(m => m.IsDefined(typeof(InjectAttribute), false)))
                {
                    m.Invoke(obj, m.GetParameters().Select(p => container.Resolve(p.ParameterType)).ToArray());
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

        /// <summary>Injects the components of the object and all its children, inactive ones included.</summary>
        public static void InjectRecursive(GameObject gameObject, Container container)
        {
            foreach (MonoBehaviour mb in gameObject.GetComponentsInChildren<MonoBehaviour>(true))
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
        private static bool hooked;

        [ModuleInitializer]
        internal static void Hook()
        {
            if (hooked)
            {
                return;
            }
            hooked = true;
            EngineHost.SceneBuilt += OnSceneBuilt;
            SceneManager.sceneUnloaded += OnSceneUnloaded;
        }

        private static void OnSceneBuilt(Scene scene)
        {
            var builder = new ContainerBuilder().SetName(scene.name);
            if (ProjectScope.Container != null)
            {
                builder.SetParent(ProjectScope.Container);
            }
            Container container = builder.Build();
            Containers[scene] = container;
            foreach (GameObject root in scene.GetRootGameObjects())
            {
                foreach (MonoBehaviour mb in root.GetComponentsInChildren<MonoBehaviour>(true))
                {
                    try
                    {
                        Injectors.AttributeInjector.Inject(mb, container);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("Injection of " + mb.GetType().Name + " on '" + mb.name + "' failed: " + e.Message);
                    }
                }
            }
        }

        private static void OnSceneUnloaded(Scene scene)
        {
            if (Containers.Remove(scene, out Container c))
            {
                c.Dispose();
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

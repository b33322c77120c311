// The host's scene builders: the objects a Unity scene of each name holds for this code (not Unity scenes).
using System;
using System.Reflection;
using SceneBootLoaders;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        public static void Register()
        {
            Add("Boot", Boot);
            Add("MainMenu", MainMenu);
            Add("Shelter", Shelter);
            Add("Raid", Raid);
            Add("RaidOffline", RaidOffline);
            Add("Field", Field);
            Add("LocationSelect", LocationSelect);
            Add("TestStartup", TestStartup);
        }

        private static void Add(string name, Action build)
        {
            EngineHost.RegisterScene(name, () =>
            {
                build();
                Components(name);
            });
        }

        /// <summary>Components that several scenes hold (layout helpers, language and debug displays).</summary>
        static partial void Components(string scene);

        private static void Boot()
        {
            var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(UnityEngine.Canvas));
            var loader = new GameObject("Loader", typeof(RectTransform));
            loader.transform.SetParent(canvas.transform, false);
            new GameObject("BootSceneLoader").AddComponent<BootSceneLoader>();
        }

        private static void MainMenu()
        {
            new GameObject("MainBootLoader").AddComponent<MainBootLoader>();
            Inactive("AuthScreen").AddComponent<Ui.Auth.AuthScreenController>();
            Inactive("HubScreen").AddComponent<Ui.Hub.HubScreenController>();
            Inactive("ProfileOverlay").AddComponent<Ui.Profile.ProfileOverlayController>().GetComponent<UnityEngine.UIElements.UIDocument>().sortingOrder = 10;
            Inactive("SettingsOverlay").AddComponent<Ui.Settings.SettingsOverlayController>().GetComponent<UnityEngine.UIElements.UIDocument>().sortingOrder = 10;
        }

        /// <summary>A new object that starts inactive, as a screen placed disabled in a scene.</summary>
        internal static GameObject Inactive(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            return go;
        }

        /// <summary>Sets a serialized field, as the scene file would.</summary>
        internal static T Set<T>(T component, string field, object value) where T : Component
        {
            for (var type = component.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (info == null) continue;
                info.SetValue(component, value);
                return component;
            }
            throw new ArgumentException($"{component.GetType().Name} has no field {field}");
        }
    }
}

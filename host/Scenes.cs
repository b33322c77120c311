// The host's scene builders: the objects a Unity scene of each name holds for this code (not Unity scenes).
using System;
using System.Reflection;
using SceneBootLoaders;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        public static void Register()
        {
            EngineHost.RegisterScene("Boot", Boot);
            EngineHost.RegisterScene("MainMenu", MainMenu);
            EngineHost.RegisterScene("Shelter", Shelter);
            EngineHost.RegisterScene("Raid", Raid);
            EngineHost.RegisterScene("RaidOffline", RaidOffline);
            EngineHost.RegisterScene("Field", Field);
            EngineHost.RegisterScene("LocationSelect", LocationSelect);
            EngineHost.RegisterScene("TestStartup", TestStartup);
        }

        private static void Boot()
        {
            var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(UnityEngine.Canvas));
            var loader = new GameObject("Loader", typeof(RectTransform));
            loader.transform.SetParent(canvas.transform, false);
            new GameObject("BootSceneLoader").AddComponent<BootSceneLoader>();
            // Boot loads once, so the persistent overlay exists once.
            var overlay = new GameObject("VersionOverlay", typeof(RectTransform), typeof(Canvas));
            Set(overlay.AddComponent<Ui.DisplayData.VersionOverlay>(), "versionText", TmpLabel(overlay, "VersionText"));
        }

        private static void MainMenu()
        {
            new GameObject("MainBootLoader").AddComponent<MainBootLoader>();
            Inactive("AuthScreen").AddComponent<Ui.Auth.AuthScreenController>();
            Inactive("HubScreen").AddComponent<Ui.Hub.HubScreenController>();
            Overlay<Ui.Profile.ProfileOverlayController>("ProfileOverlay");
            Overlay<Ui.Settings.SettingsOverlayController>("SettingsOverlay");
            LanguageButtons();
            DebugDisplays();
        }

        /// <summary>A new object that starts inactive, as a screen placed disabled in a scene.</summary>
        internal static GameObject Inactive(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            return go;
        }

        /// <summary>An inactive UI Toolkit screen drawn over the scene's other screens; its controller loads its view on enable.</summary>
        internal static void Overlay<T>(string name) where T : Component
        {
            var go = Inactive(name);
            go.AddComponent<UnityEngine.UIElements.UIDocument>().sortingOrder = 10;
            go.AddComponent<T>();
        }

        /// <summary>A new UI object under <paramref name="parent"/> (or a root when null) holding a RectTransform and a T.</summary>
        internal static T UiChild<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }

        internal static TextMeshProUGUI TmpLabel(GameObject parent, string name) => UiChild<TextMeshProUGUI>(parent, name);

        /// <summary>A uGUI button with an Image, its label a child Text.</summary>
        internal static Button UiButton(GameObject parent, string name, string label)
        {
            var button = UiChild<Button>(parent, name);
            button.gameObject.AddComponent<Image>();
            UiChild<Text>(button.gameObject, "Text").text = label;
            return button;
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

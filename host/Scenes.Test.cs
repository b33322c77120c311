// The host's manual test scene TestStartup (not a Unity scene).
using TMPro;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>A canvas with an input field, a button and a label, wired to TestStartupScene.</summary>
        private static void TestStartup()
        {
            var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
            var test = new GameObject("TestStartupScene").AddComponent<Tests.TestStartupScene>();
            Set(test, "inputField", UiChild<TMP_InputField>(canvas, "InputField"));
            Set(test, "submitButton", UiChild<UnityEngine.UI.Button>(canvas, "SubmitButton"));
            Set(test, "displayText", TmpLabel(canvas, "DisplayText"));
        }
    }
}

// The host: does Unity's part for the game (start-up, frame loop, typed commands); not Unity itself.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using Reflex;
using Reflex.Core;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;

namespace Host
{
    /// <summary>
    /// Runs the game without a window. Main parses options and calls Start to load the first scene,
    /// then loops over typed commands from a reader thread, running one idle frame whenever no
    /// command is waiting.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Fixed step of each simulated frame, one sixtieth of a second; Wait turns seconds into a
        /// frame count with it, and Frames sleeps about this long after each frame.
        /// </summary>
        private const float FrameTime = 1f / 60f;

        public static int Main(string[] args)
        {
            // Defaults when an option is absent: the Boot scene, a .game-client folder under the
            // user profile, and matchmaking on.
            string scene = "Boot";
            string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game-client");
            bool matchmaking = true;
            // Options are read as flag/value pairs, and the loop stops before a trailing flag that
            // has no value, so "--scene Shelter --data" keeps the default data path; an unknown
            // flag skips its value too.
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                // Only the exact value "off" turns matchmaking off; any other value leaves it on.
                if (args[i] == "--scene") scene = args[i + 1];
                else if (args[i] == "--data") data = args[i + 1];
                else if (args[i] == "--matchmaking") matchmaking = args[i + 1] != "off";
            }

            // The engine is set up and the first scene is loaded before any command is read.
            Start(scene, data, matchmaking);
            // Console.ReadLine blocks, so lines are read on a background thread into this queue;
            // that lets the main thread keep running frames while no command is waiting.
            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) lines.Add(line);
                // End of input completes the collection, which the main loop treats as a stop once
                // every queued line has run.
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            // Each pass does one thing: it runs a queued line, stops on completed input with an
            // empty queue, or advances one idle frame.
            while (true)
            {
                if (lines.TryTake(out var line))
                {
                    // A false result (quit) stops the loop before any later queued lines run.
                    if (!Run(line)) break;
                }
                else if (lines.IsCompleted)
                {
                    break;
                }
                else
                {
                    Frames(1);
                }
            }
            // Both exits, quit and end of input, reach Quit and return exit code 0.
            EngineHost.Quit();
            return 0;
        }

        /// <summary>
        /// Sets the engine's settings, builds the project container and loads the first scene;
        /// <paramref name="matchmaking"/> is the Shelter scene's matchmaking setting.
        /// </summary>
        public static void Start(string scene, string dataPath, bool matchmaking = true)
        {
            // The Shelter builder reads this setting when it runs, so it must be set before any
            // scene loads.
            Scenes.Matchmaking = matchmaking;
            // The data folder is created if it is missing, and then becomes the persistent data
            // path.
            Directory.CreateDirectory(dataPath);
            Application.persistentDataPath = dataPath;
            Application.version = "1.0.0";
            // Builders must be registered by name before EngineHost.Start loads one.
            Scenes.Register();
            // The project container is built from a ProjectInstaller prefab before the first scene
            // starts.
            var scope = EngineHost.Prefab("ProjectScope", go => go.AddComponent<ProjectInstaller>());
            ProjectScope.Build(scope.GetComponent<ProjectInstaller>());
            EngineHost.Start(scene);
        }

        /// <summary>Runs frames for about that many seconds of game time.</summary>
        public static void Wait(float seconds) => Frames((int)Math.Ceiling(seconds / FrameTime));

        private static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                EngineHost.Frame(FrameTime);
                // (int)(FrameTime * 1000) truncates 16.67 ms to 16, so each frame sleeps 16 ms on
                // top of its own work.
                Thread.Sleep((int)(FrameTime * 1000));
            }
        }

        /// <summary>Runs one typed command; false when the host should stop.</summary>
        public static bool Run(string line)
        {
            // The line splits into at most three words, and the last keeps its spaces: "type name
            // hello world" gives the name and "hello world".
            var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            // A blank line is ignored and keeps the host running.
            if (parts.Length == 0) return true;
            // A missing word reads as an empty string.
            string Arg(int i) => parts.Length > i ? parts[i] : "";
            // Parsing uses the invariant culture, so decimals take a dot; an empty or malformed
            // number throws FormatException out of Run.
            float Number(int i) => float.Parse(Arg(i), CultureInfo.InvariantCulture);
            switch (parts[0])
            {
                case "click":
                    // Click takes the whole rest of the line, so "click Start Game" looks for
                    // "Start Game".
                    string name = line.Trim().Substring(parts[0].Length).Trim();
                    if (!UIHost.Click(name)) Console.WriteLine($"no element or button named '{name}'");
                    // Input commands run one or two frames afterwards, so the change has passed
                    // through a frame before the next command runs.
                    Frames(1);
                    break;
                case "type":
                    if (!UIHost.Type(Arg(1), Arg(2))) Console.WriteLine($"no text field named '{Arg(1)}'");
                    Frames(1);
                    break;
                case "key":
                    InputState.Press(Arg(1));
                    Frames(2);
                    break;
                case "hold":
                    // The key stays held for the given seconds, and the host runs frames for that
                    // same time.
                    InputState.Hold(Arg(1), Number(2));
                    Wait(Number(2));
                    break;
                case "mouse":
                    InputState.SetMouse(Number(1), Number(2));
                    Frames(1);
                    break;
                case "mouseclick":
                    InputState.MouseClick();
                    Frames(2);
                    break;
                case "wait":
                    Wait(Number(1));
                    break;
                case "load":
                    SceneManager.LoadScene(Arg(1));
                    Frames(2);
                    break;
                case "show":
                    // Show and scene print their result without advancing any frames.
                    Console.WriteLine(UIHost.Show());
                    break;
                case "scene":
                    Console.WriteLine(DescribeScene());
                    break;
                case "quit":
                    return false;
                default:
                    // An unknown command is reported and the host keeps running.
                    Console.WriteLine($"unknown command '{parts[0]}'");
                    break;
            }
            return true;
        }

        /// <summary>The active scene and its root objects with active flag and position.</summary>
        private static string DescribeScene()
        {
            var scene = SceneManager.GetActiveScene();
            var text = new StringBuilder($"scene {scene.name}");
            foreach (var root in scene.GetRootGameObjects())
            {
                var p = root.transform.position;
                // Coordinates use invariant formatting with at most two decimals: x 1.5 and y -3
                // print as "(1.5, -3)".
                text.Append(FormattableString.Invariant($"\n  {root.name} [{(root.activeSelf ? "active" : "inactive")}] ({p.x:0.##}, {p.y:0.##})"));
            }
            return text.ToString();
        }
    }
}

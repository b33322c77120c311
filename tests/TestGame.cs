using System;
using System.IO;
using System.Threading.Tasks;
using Interfaces;
using Microsoft.AspNetCore.Builder;
using Models;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the game as ./run.sh joins it: the server stand-in in-process and the host's start,
    /// with a fresh data folder, the log captured.
    /// </summary>
    public static class TestGame
    {
        private static WebApplication server;
        private static string serverArgs;
        private static readonly StringWriter log = new StringWriter();
        private static readonly object sync = new object();

        /// <summary>Everything the game logged since the last Start.</summary>
        public static string Log
        {
            get { lock (sync) return log.ToString(); }
        }

        public static void StartServer(params string[] args)
        {
            string key = string.Join(" ", args);
            if (server != null && serverArgs == key) return;
            StopServer();
            server = GameServer.Program.Start(args);
            serverArgs = key;
        }

        public static void StopServer()
        {
            if (server == null) return;
            // The engine's main-thread context runs posted work only during frames, so the stop
            // runs off it.
            var app = server;
            Task.Run(async () =>
            {
                await app.StopAsync();
                await app.DisposeAsync();
            }).GetAwaiter().GetResult();
            server = null;
        }

        /// <summary>Starts the game in <paramref name="scene"/> with a new data folder (or the given one) and the host's matchmaking option.</summary>
        public static string Start(string scene, string dataPath = null, bool matchmaking = true)
        {
            if (EngineHost.Started) EngineHost.Quit();
            EngineHost.Reset();
            lock (sync) log.GetStringBuilder().Clear();
            Console.SetOut(TextWriter.Synchronized(log));
            dataPath ??= Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
            Host.Program.Start(scene, dataPath, matchmaking);
            return dataPath;
        }

        /// <summary>Runs typed commands as the host reads them.</summary>
        public static void Run(params string[] commands)
        {
            foreach (var command in commands) Host.Program.Run(command);
        }

        /// <summary>Runs frames until <paramref name="condition"/> holds; false when time runs out.</summary>
        public static bool WaitUntil(Func<bool> condition, float seconds = 15f)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < end)
            {
                if (condition()) return true;
                Host.Program.Wait(0.05f);
            }
            return condition();
        }

        public static bool WaitForLog(string text, float seconds = 15f) => WaitUntil(() => Log.Contains(text), seconds);

        /// <summary>Runs frames until the task has finished; its result.</summary>
        public static T Await<T>(Task<T> task)
        {
            Await((Task)task);
            return task.Result;
        }

        public static void Await(Task task) => Assert.True(WaitUntil(() => task.IsCompleted), "task did not finish");

        public static string Show() => UnityEngine.UIElements.UIHost.Show();

        /// <summary>A service of the project container.</summary>
        public static T Resolve<T>() => Reflex.Core.ProjectScope.Container.Resolve<T>();

        /// <summary>
        /// Boots (in a new or the given data folder) against the running server, signs in as a guest
        /// if asked, waits for the hub and its progress load; returns the data folder.
        /// </summary>
        public static string ToHub(string data = null, bool signIn = true, bool matchmaking = true)
        {
            data = Start("Boot", data, matchmaking);
            if (signIn)
            {
                Assert.True(WaitForLog("показываем экран авторизации"));
                Run("click btn-guest");
            }
            Assert.True(WaitForLog("Показываем главное меню"));
            Assert.True(WaitForLog("[PlayerProgressService]"));
            return data;
        }

        /// <summary>Queues for <paramref name="slug"/> through the project's metaserver service, polls until ready and accepts.</summary>
        public static AcceptMatchResponse AcceptMatch(string slug)
        {
            var meta = Resolve<IMetaserverService>();
            Assert.True(Await(meta.PostAsync("/matchmaking/queue", new { location_slug = slug })).Success);
            string status = null;
            for (int i = 0; i < 5 && status != "ready"; i++)
                status = (string)JObject.Parse(Await(meta.GetAsync("/matchmaking/status")).RawJson)["data"]["status"];
            return JObject.Parse(Await(meta.PostAsync("/matchmaking/accept")).RawJson)["data"].ToObject<AcceptMatchResponse>();
        }

        /// <summary>The server, ToHub, then the start button; returns the player once the shelter is ready.</summary>
        public static GameObject EnterShelter(string data = null, bool signIn = true, bool matchmaking = true)
        {
            StartServer();
            ToHub(data, signIn, matchmaking);
            Run("click btn-start-game");
            Assert.True(WaitForLog("Убежище готово"));
            Assert.Equal("Shelter", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            return GameObject.Find("LocalPlayer");
        }
    }
}

/*
 * Drives raid scenes end to end through TestGame: each test starts the server, loads a scene or
 * goes through the hub, steers the game with scripted input, then asserts on the scene graph, the
 * UI text from TestGame.Show and the growing TestGame.Log. The first group plays raids as a player
 * would: boot order, a second player, the binary protocol, the menu, loot, results, queueing and
 * an offline launch. The second group calls match event processing and the spawn manager directly.
 * Peer adds another player as its own Nakama client and socket, blocking on every async step.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Characters.Player;
using Interfaces;
using Nakama;
using Network;
using Network.Binary;
using Network.Data;
using Network.MatchEvents;
using Services;
using Ui.Raid;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>
    /// Every test starts from TestGame.StartServer or TestGame.Start, so no test depends on state
    /// left by another one.
    /// </summary>
    public class RaidTests
    {
        // ==================== raids as they are played ====================

        [Fact]
        public void RaidBootLoaderLoadsTheMapThenOpensTheGateAndJoinsAMatch()
        {
            // Resetting the session context before loading Raid makes the boot loader take its
            // location only from the slug set next.
            TestGame.StartServer();
            TestGame.ToHub();
            RaidSessionContext.Reset();
            RaidSessionContext.LocationSlug = "dark_forest";
            SceneManager.LoadScene("Raid");

            // The raid counts as started only once the local player exists and its
            // PlayerController is enabled, because the controller stays off until the map is
            // ready.
            Assert.True(TestGame.WaitUntil(() => Local() != null && Local().GetComponent<PlayerController>().enabled));
            Assert.True(TestGame.WaitForLog("Успешно присоединились к матчу"));
            Assert.NotNull(GameObject.Find("Map_dark_forest"));
            Assert.True(TestGame.Resolve<IMatchmakingService>().IsInMatch());
            // The map must finish loading before multiplayer starts, so the log line for the
            // loaded map has to come earlier than the multiplayer init banner.
            Assert.True(TestGame.Log.IndexOf("Map 'dark_forest' loaded") < TestGame.Log.IndexOf("=== Инициализация мультиплеера ==="));
        }

        [Fact]
        public void AnotherPlayerSpawnsMovesAndLeaves()
        {
            TestGame.StartServer();
            TestGame.Start("Raid");
            Assert.True(TestGame.WaitUntil(() => Local() != null));
            // The peer joins the same match as the local client, using the match id taken from the
            // matchmaking service.
            using var peer = new Peer(TestGame.Resolve<IMatchmakingService>().CurrentMatch.MatchId);
            // A remote player's GameObject is named from the sender's user id, which is how the
            // test finds it in the scene.
            string remoteName = "RemotePlayer_" + peer.Session.UserId;

            Assert.True(TestGame.WaitUntil(() => GameObject.Find(remoteName) != null));
            var remote = GameObject.Find(remoteName);
            Assert.True(remote.GetComponent<RemotePlayerController>().enabled);
            // A remote copy must be driven by the network alone, so its local input controller is
            // off.
            Assert.False(remote.GetComponent<PlayerController>().enabled);

            Vector3 start = remote.transform.position;
            // The input is sent as UTF-8 JSON with sequence 1 and an x position 0.25 to the right
            // of where the remote stands, so the remote is expected to end within 0.01 of start.x
            // + 0.25.
            peer.Send(OpCodes.CLIENT_INPUT, Encoding.UTF8.GetBytes(new ClientInputData { sequence = 1, move_x = 1, position_x = start.x + 0.25f, position_y = start.y }.ToJson()));
            Assert.True(TestGame.WaitUntil(() => Mathf.Abs(remote.transform.position.x - (start.x + 0.25f)) < 0.01f));

            // Leaving the match has to remove the remote copy and leave the local player in place.
            peer.Leave();
            Assert.True(TestGame.WaitUntil(() => GameObject.Find(remoteName) == null));
            Assert.NotNull(Local());
        }

        [Fact]
        public void WalkingSendsBinaryInputAndTheServersBinaryDeltasComeBack()
        {
            // The server gets the binary-protocol flag, so both input and delta updates travel as
            // binary rather than JSON.
            TestGame.StartServer("--binary-protocol", "true");
            TestGame.ToHub();
            RaidSessionContext.Reset();
            SceneManager.LoadScene("Raid");
            Assert.True(TestGame.WaitUntil(() => Local() != null && Local().GetComponent<PlayerController>().enabled));
            // The peer takes no part in the movement; it only watches the DELTA_UPDATE messages
            // the server broadcasts.
            using var peer = new Peer(TestGame.Resolve<IMatchmakingService>().CurrentMatch.MatchId);
            string localId = TestGame.Resolve<INakamaService>().Session.UserId;
            float x = Local().transform.position.x;

            // Holds d for one second and then waits 0.1 s; the local position must move between
            // 2.5 and 3.5 units to the right of x.
            TestGame.Run("hold d 1", "wait 0.1");

            Assert.InRange(Local().transform.position.x, x + 2.5f, x + 3.5f);
            // The server echo counts only if a binary delta, parsed with the same BinaryProtocol,
            // lists the local user more than 2 units past the start, so the input sent really
            // reached the server.
            Assert.NotNull(peer.Receive(OpCodes.DELTA_UPDATE, data => BinaryProtocol.ParseDeltaUpdate(data).players.Any(p => p.user_id == localId && p.position.x > x + 2f)));
            Assert.DoesNotContain("Ошибка обработки события", TestGame.Log);
            Assert.DoesNotContain("[BinaryProtocol]", TestGame.Log);
            // A three-byte array is rejected with null and not with an exception.
            Assert.Null(BinaryProtocol.ParseDeltaUpdate(new byte[] { 2, 0, 0 }));
        }

        [Fact]
        public void GameMenuTogglesAndLogoutLeavesTheMatchForTheSignInScreen()
        {
            TestGame.StartServer();
            TestGame.Start("Raid");
            // Escape has no effect until GameMenu has logged its init line, so the test waits for
            // both the player and that line.
            Assert.True(TestGame.WaitUntil(() => Local() != null && TestGame.Log.Contains("GameMenu initialized")));

            // Escape opens the menu, which shows the logout button; MenuButton then closes it
            // again.
            TestGame.Run("key escape");
            Assert.Contains("btn-logout", TestGame.Show());
            TestGame.Run("click MenuButton");
            Assert.DoesNotContain("btn-logout", TestGame.Show());
            // The menu is opened again by its button this time, and the logout is clicked.
            TestGame.Run("click MenuButton", "click btn-logout");

            // Logout leaves the match and returns to MainMenu, which shows the guest sign-in
            // button.
            Assert.True(TestGame.WaitUntil(() => TestGame.Show().Contains("btn-guest")));
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Assert.Contains("Успешно покинули матч", TestGame.Log);
            Assert.False(TestGame.Resolve<IMatchmakingService>().IsInMatch());
        }

        [Fact]
        public void LootContainerOpensAndATakenItemIsMarked()
        {
            TestGame.StartServer();
            TestGame.Start("Raid");
            Assert.True(TestGame.WaitUntil(() => Local() != null));

            // The view subscribed before the socket existed: it must have picked it up on OnSocketReady.
            Object.FindFirstObjectByType<ContainerViewController>().OpenContainer("crate_1");
            // The item's take button shows up only after the server has answered the open request.
            Assert.True(TestGame.WaitUntil(() => TestGame.Show().Contains("take-crate_1_item_1")));
            Assert.Contains("предметов", TestGame.Show());

            TestGame.Run("click take-crate_1_item_1");
            // After a take, the item button changes its text, gains the taken class and is
            // disabled, which is how the UI marks it.
            Assert.True(TestGame.WaitUntil(() => TestGame.Show().Contains("take-crate_1_item_1 (Button) \"Забрано\" .btn-take .taken (disabled)")));
            TestGame.Run("click btn-close-container");
            Assert.DoesNotContain("container-title", TestGame.Show());
            // An op code the client does not handle is logged as unknown and the flow carries on.
            Assert.Contains("Неизвестный OpCode: 24", TestGame.Log);
        }

        [Fact]
        public void RaidResultsShowTheServersOutcomeAndTheMenuButtonLoadsMainMenu()
        {
            TestGame.StartServer();
            TestGame.ToHub();
            var matchmaking = TestGame.Resolve<IMatchmakingService>();
            // Before any socket exists, the match handler disposes quietly.
            TestGame.Resolve<IMatchEventHandler>().Dispose();
            // AcceptMatch supplies the session token, session id and Nakama match id for
            // dark_forest; the join passes the first two as match metadata.
            var accept = TestGame.AcceptMatch("dark_forest");
            var metadata = new Dictionary<string, string> { ["session_token"] = accept.session_token, ["session_id"] = accept.session_id };
            Assert.True(TestGame.Await(matchmaking.JoinMatchAsync(accept.nakama_match_id, metadata)));
            // Joining and then leaving gives the session id an outcome on the server, which the
            // results screen then fetches.
            TestGame.Await(matchmaking.LeaveMatchAsync());
            RaidSessionContext.Reset();
            SceneManager.LoadScene("Raid");
            RaidResultsController results = null;
            // The results controller starts inactive, so the search must include inactive objects.
            Assert.True(TestGame.WaitUntil(() => (results = Object.FindObjectOfType<RaidResultsController>(true)) != null));
            results.SetSessionId(accept.session_id);
            // Setting the session id before activation makes the screen load the server's outcome
            // for that session, shown here as an evacuation with +25 coins.
            results.gameObject.SetActive(true);
            Assert.True(TestGame.WaitUntil(() => TestGame.Show().Contains("\"ЭВАКУАЦИЯ\"")));
            Assert.Contains("stat-coins-value (Label) \"+25\"", TestGame.Show());
            // Shown in the frame it is enabled, before its elements are looked up.
            results.SetSessionId(null);
            results.gameObject.SetActive(false);
            results.gameObject.SetActive(true);
            // The time argument is in seconds: 125 s becomes 2 minutes and 5 seconds, shown as
            // "2:05".
            results.ShowDeath("Поле", 125, 7);
            Assert.True(TestGame.WaitUntil(() => TestGame.Show().Contains("\"ГИБЕЛЬ\"")));
            Assert.Contains("stat-time-value (Label) \"2:05\"", TestGame.Show());

            TestGame.Run("click btn-menu");
            Assert.True(TestGame.WaitUntil(() => SceneManager.GetActiveScene().name == "MainMenu"));
        }

        [Fact]
        public void LocationSelectQueuesAcceptsJoinsAndLoadsTheMapIntoField()
        {
            TestGame.StartServer();
            TestGame.ToHub();
            SceneManager.LoadScene("LocationSelect");
            // The screen is ready once the location list and the loadout names have arrived from
            // the server.
            Assert.True(TestGame.WaitUntil(() => TestGame.Show().Contains("\"Поле\"") && TestGame.Show().Contains("Налегке")));

            TestGame.Run("click btn-raid");
            // With no location chosen, the raid button only asks the player to pick one.
            Assert.Contains("Выберите локацию", TestGame.Show());
            TestGame.Run("click Поле", "click btn-raid");
            // While queued, the raid button turns into a cancel button.
            Assert.True(TestGame.WaitUntil(() => TestGame.Show().Contains("btn-raid (Button) \"Отмена\"")));
            // Leaving the queue by "back" gives the button its label back (not only its own cancel click).
            TestGame.Run("click btn-back");
            Assert.True(TestGame.WaitUntil(() => TestGame.Show().Contains("btn-raid (Button) \"В рейд!\"")));
            // The poll under way finds the queue left.
            Assert.True(TestGame.WaitUntil(() => TestGame.Show().Contains("\"Вышли из очереди\"")));
            // Cancelled and queued again within one poll delay: the first poll loop stops at its
            // next reply, so two status polls reach the match (not a third from the old loop).
            TestGame.Run("click btn-raid");
            Assert.True(TestGame.WaitUntil(() => TestGame.Show().Contains("btn-raid (Button) \"Отмена\"")));
            TestGame.Run("click btn-raid");
            Assert.True(TestGame.WaitUntil(() => TestGame.Show().Contains("btn-raid (Button) \"В рейд!\"")));
            // The current log length marks where the last queue begins, so later polls can be
            // counted apart from the earlier loops.
            int requeued = TestGame.Log.Length;
            TestGame.Run("click btn-raid");

            // Queueing, being accepted, joining and loading the map can take up to 20 seconds.
            Assert.True(TestGame.WaitUntil(() => Local() != null && GameObject.Find("Map_raid_field") != null, 20));
            // The extra three seconds let any poll loop still running write its status request, so
            // a stray third poll would show up in the count.
            TestGame.Run("wait 3");
            Assert.Equal(2, Regex.Matches(TestGame.Log.Substring(requeued), "GET /matchmaking/status →").Count);
            // The Field scene is active, yet no GameObject is named Field; the map object loaded
            // into it is Map_raid_field.
            Assert.Equal("Field", SceneManager.GetActiveScene().name);
            Assert.Null(GameObject.Find("Field"));
            Assert.True(TestGame.WaitUntil(() => Local().GetComponent<PlayerController>().enabled));
            Assert.True(TestGame.Resolve<IMatchmakingService>().IsInMatch());
        }

        [Fact]
        public void OfflineRaidSpawnsTheLocalPlayerAtAMapMarker()
        {
            TestGame.StartServer();
            TestGame.ToHub();
            // Launching a raid with no matchmaking returns a task whose result says whether the
            // launch worked.
            var launch = TestGame.Resolve<IRaidLauncher>().LaunchRaidAsync("birch_grove");

            Assert.True(TestGame.WaitUntil(() => launch.IsCompleted && Local() != null && Local().GetComponent<PlayerController>().enabled));
            Assert.True(launch.Result);
            Assert.Equal("RaidOffline", SceneManager.GetActiveScene().name);
            // Spawn points are any child transforms of the loaded map whose names start with
            // spawn_player.
            var markers = GameObject.Find("Map_birch_grove").GetComponentsInChildren<Transform>().Where(t => t.name.StartsWith("spawn_player"));
            // The player must stand within 0.1 units of one of those markers, and no match is
            // joined.
            Assert.Contains(markers, m => Vector2.Distance(m.position, Local().transform.position) < 0.1f);
            Assert.False(TestGame.Resolve<IMatchmakingService>().IsInMatch());
        }

        // ==================== match event rules ====================

        [Fact]
        public void DeltaCorrectsTheLocalPlayerSpawnsUnknownRemotesAndDropsNaNPositions()
        {
            TestGame.StartServer();
            TestGame.Start("Raid");
            Assert.True(TestGame.WaitUntil(() => Local() != null && Local().GetComponent<PlayerController>().enabled));
            string localId = TestGame.Resolve<INakamaService>().Session.UserId;
            // The DELTA_UPDATE processor is built straight from the factory, so its payload
            // reaches the game without going through a socket.
            var processor = new MatchEventProcessorFactory(TestGame.Resolve<INakamaService>(), TestGame.Resolve<IPlayerSpawnManagerProvider>(), TestGame.Resolve<IConfigService>()).GetProcessor(OpCodes.DELTA_UPDATE);
            Vector3 at = Local().transform.position;

            // FormattableString.Invariant makes the JSON use '.' as the decimal separator whatever
            // the current culture; the NaN entry is written as a bare token.
            processor.Process(Encoding.UTF8.GetBytes("{\"players\":[" +
                FormattableString.Invariant($"{{\"user_id\":\"{localId}\",\"position\":{{\"x\":{at.x + 10},\"y\":{at.y}}}}},") +
                "{\"user_id\":\"ghost\",\"position\":{\"x\":3,\"y\":4}}," +
                "{\"user_id\":\"nan\",\"position\":{\"x\":NaN,\"y\":1}}]}"));

            // A delta for the local user moves it to the server's x, here 10 units from where it
            // stood, checked to 3 decimal places.
            Assert.Equal(at.x + 10, Local().transform.position.x, 3);
            // The local user's own id never spawns a remote copy, while an unknown id such as
            // ghost spawns one at once.
            Assert.Null(GameObject.Find("RemotePlayer_" + localId));
            Assert.True(GameObject.Find("RemotePlayer_ghost").GetComponent<RemotePlayerController>().enabled);
            // An entry with a non-finite position is logged and spawns nothing.
            Assert.Null(GameObject.Find("RemotePlayer_nan"));
            Assert.Contains("Невалидная позиция для nan", TestGame.Log);

            // An event queued while the main thread drains the queue waits for the next frame.
            int runs = 0;
            // Each run enqueues itself again, up to 100 runs; if the queue were drained until
            // empty, all 100 would run in a single drain.
            void Again() { if (++runs < 100) Utils.MainThreadDispatcher.Enqueue(Again); }
            Utils.MainThreadDispatcher.Enqueue(Again);
            TestGame.Run("wait 0.01");
            // Exactly one run after the wait shows that the copy enqueued during a drain was left
            // for a later frame.
            Assert.Equal(1, runs);
        }

        [Fact]
        public void SpawnManagerKeepsControllersOffUntilTheMapGateOpens()
        {
            // The offline scene is started directly, with no hub and no server, and the session
            // context is reset so no location is preset.
            RaidSessionContext.Reset();
            TestGame.Start("RaidOffline");
            var spawner = Object.FindFirstObjectByType<PlayerSpawnManager>();
            // Players spawned while the map gate is still closed get both controllers disabled.
            spawner.SpawnLocalPlayerAt(new Vector2(1, 1));
            spawner.SpawnRemotePlayer("early", new Vector2(2, 2));
            var local = spawner.GetPlayerById("local_player");
            var early = spawner.GetPlayerById("early");
            Assert.False(TestGame.Resolve<IMapReadyGate>().IsReady);
            Assert.All(new[] { local, early }, p => Assert.False(p.GetComponent<PlayerController>().enabled || p.GetComponent<RemotePlayerController>().enabled));

            // When the gate opens, each player turns on the controller for its role: input for the
            // local one, network for the remote.
            Assert.True(TestGame.WaitUntil(() => TestGame.Resolve<IMapReadyGate>().IsReady));
            Assert.True(local.GetComponent<PlayerController>().enabled);
            Assert.False(local.GetComponent<RemotePlayerController>().enabled);
            Assert.False(early.GetComponent<PlayerController>().enabled);
            Assert.True(early.GetComponent<RemotePlayerController>().enabled);
            spawner.SpawnRemotePlayer("late", Vector2.zero);
            // A player spawned after the gate has opened gets its remote controller enabled right
            // away.
            Assert.True(spawner.GetPlayerById("late").GetComponent<RemotePlayerController>().enabled);
        }

        // ==================== helpers ====================

        private static GameObject Local() => EngineHost.AllObjects(false).FirstOrDefault(g => g.name.StartsWith("LocalPlayer_"));

        /// <summary>A second player: the NakamaClient package as another device, in the given match.</summary>
        private sealed class Peer : IDisposable
        {
            private readonly IClient client = new Client("http", "127.0.0.1", GameServer.Program.NakamaPort, "YOUR_SERVER_KEY");
            /// <summary>
            /// Match states come in on socket threads and are read on the test thread, so they go
            /// into a concurrent queue.
            /// </summary>
            private readonly ConcurrentQueue<IMatchState> states = new ConcurrentQueue<IMatchState>();
            private readonly string matchId;
            private ISocket socket;
            public ISession Session;

            public Peer(string match)
            {
                matchId = match;
                // Device auth uses a new GUID each time, so every Peer signs in as a different
                // user from the game's own one.
                Run(async () =>
                {
                    Session = await client.AuthenticateDeviceAsync(Guid.NewGuid().ToString());
                    socket = Socket.From(client);
                    // The handler is attached before connecting and joining, so every state the
                    // socket raises from the join onward lands in the queue.
                    socket.ReceivedMatchState += states.Enqueue;
                    await socket.ConnectAsync(Session);
                    await socket.JoinMatchAsync(matchId);
                });
            }

            /// <summary>
            /// Sending blocks until the socket's send task is done or the 10 s limit of Run is
            /// reached.
            /// </summary>
            public void Send(long opCode, byte[] data) => Run(() => socket.SendMatchStateAsync(matchId, opCode, data));

            public void Leave() => Run(() => socket.LeaveMatchAsync(matchId));

            /// <summary>The first received data of that op code that <paramref name="accept"/> takes, waiting (with frames) up to 10 s.</summary>
            public byte[] Receive(long opCode, Func<byte[], bool> accept)
            {
                byte[] found = null;
                // Scans the whole queue on each poll, keeping earlier states; found stays null if
                // no state of that op code passes accept within 10 s, and that null is what gets
                // returned.
                TestGame.WaitUntil(() => (found = states.Where(s => s.OpCode == opCode).Select(s => s.State).FirstOrDefault(accept)) != null, 10);
                return found;
            }

            /// <summary>
            /// Closing the socket is all Dispose does; with using, it runs when the test ends,
            /// whether or not Leave was called.
            /// </summary>
            public void Dispose() => Run(() => socket.CloseAsync());

            /// <summary>
            /// The async work runs on the thread pool while the caller blocks; a step that takes
            /// more than 10000 ms fails the test.
            /// </summary>
            private static void Run(Func<Task> work) => Assert.True(Task.Run(work).Wait(10000));
        }
    }
}

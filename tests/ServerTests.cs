using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Interfaces;
using Nakama;
using Network.Data;
using Services;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The project's own Metaserver/Nakama services against the in-process server stand-in (issue 3).</summary>
    public class ServerTests
    {
        private static string Start(string dataPath = null)
        {
            TestGame.StartServer();
            return TestGame.Start("TestStartup", dataPath);
        }

        [Fact]
        public void RegisterLoginAndLogoutKeepOrClearTheStoredTokenAsTheServerAnswers()
        {
            Start();
            var meta = TestGame.Resolve<IMetaserverService>();
            var email = "u" + Guid.NewGuid().ToString("N").Substring(0, 10) + "@example.com";
            var registered = TestGame.Await(meta.RegisterAsync(email, "secret1", "tester"));
            Assert.True(registered.Success, registered.Error);
            Assert.Equal(meta.Token, PlayerPrefs.GetString("metaserver.token"));
            var userId = meta.UserId;
            Assert.True(int.Parse(userId) > 0);

            // A taken email keeps the sign-in; a wrong password (401) ends it, both with the server's message.
            var taken = TestGame.Await(meta.RegisterAsync(email, "other1"));
            Assert.Equal(422, taken.StatusCode);
            Assert.Equal("The email has already been taken.", taken.Error);
            Assert.True(meta.IsAuthenticated);
            var wrong = TestGame.Await(meta.LoginAsync(email, "secret2"));
            Assert.False(wrong.Success);
            Assert.Equal("Invalid credentials.", wrong.Error);
            Assert.False(meta.IsAuthenticated);
            Assert.Equal("", PlayerPrefs.GetString("metaserver.token", ""));

            Assert.True(TestGame.Await(meta.LoginAsync(email, "secret1")).Success);
            Assert.Equal(userId, meta.UserId);

            // A logged-out token restored at the next start is refused and forgotten.
            var token = meta.Token;
            Assert.True(TestGame.Await(meta.LogoutAsync()));
            PlayerPrefs.SetString("metaserver.token", token);
            var restored = new MetaserverService();
            Assert.True(restored.IsAuthenticated);
            var refused = TestGame.Await(restored.GetAsync("/loadouts"));
            Assert.Equal("Unauthenticated.", refused.Error);
            Assert.False(restored.IsAuthenticated);
        }

        [Fact]
        public void DeviceSignInThenConfigsLoadIntoConfigService()
        {
            Start();
            var nakama = TestGame.Resolve<INakamaService>();
            var configs = TestGame.Resolve<IConfigService>();
            Assert.True(TestGame.Await(nakama.AuthenticateAsync()));
            Assert.False(string.IsNullOrEmpty(nakama.Session.UserId));

            string Config(string type) => TestGame.Await(nakama.GetConfigAsync(type));
            configs.LoadGameConfig(Config("some_config"));
            configs.LoadAppConfig(Config("app_config"));
            configs.LoadEnemyConfig(Config("enemy_config"));
            configs.LoadPlayerConfig(Config("player_config"));
            configs.LoadMapsConfig(Config("maps_config"));

            Assert.True(configs.IsConfigLoaded);
            Assert.Equal(3f, configs.PlayerConfig.PlayerWalkingSpeed);
            Assert.Contains(configs.MapsConfig.Maps, m => m.Slug == "raid_field");
            Assert.Null(Config("no_such_config"));
        }

        [Fact]
        public void ProgressSavedToNakamaStorageLoadsAfterARestart()
        {
            var data = Start();
            Assert.True(TestGame.Await(TestGame.Resolve<INakamaService>().AuthenticateAsync()));
            var progress = TestGame.Resolve<IPlayerProgressService>();
            progress.AddCoins(7);
            progress.AddItem("wood", 2);
            Assert.True(TestGame.Await(progress.SaveProgressAsync()));

            Start(data);
            Assert.True(TestGame.Await(TestGame.Resolve<INakamaService>().AuthenticateAsync()));
            progress = TestGame.Resolve<IPlayerProgressService>();
            Assert.True(TestGame.Await(progress.LoadProgressAsync()));
            Assert.Equal(7, progress.PlayerProgress.Coins);
            Assert.Equal(2, progress.PlayerProgress.Inventory.Single(i => i.ItemId == "wood").Count);
        }

        [Fact]
        public void AcceptedMatchJoinGetsADeltaUpdateForClientInput()
        {
            Start();
            var nakama = TestGame.Resolve<INakamaService>();
            var matchmaking = TestGame.Resolve<IMatchmakingService>();
            Assert.True(TestGame.Await(TestGame.Resolve<IMetaserverService>().GuestAsync()).Success);
            Assert.True(TestGame.Await(nakama.AuthenticateAsync()));
            var accept = TestGame.AcceptMatch("raid_field");

            var metadata = new Dictionary<string, string> { ["session_token"] = accept.session_token, ["session_id"] = accept.session_id };
            Assert.True(TestGame.Await(matchmaking.JoinMatchAsync(accept.nakama_match_id, metadata)));
            Assert.Equal(MatchmakingState.InMatch, matchmaking.State);
            var received = new ConcurrentQueue<IMatchState>();
            nakama.SocketClient.ReceivedMatchState += received.Enqueue;

            TestGame.Await(nakama.SendClientInputAsync(accept.nakama_match_id, new ClientInputData { sequence = 1, move_x = 1 }, false));
            Assert.True(TestGame.WaitUntil(() => received.Any(s => s.OpCode == 12)));
            var delta = JsonUtility.FromJson<DeltaUpdateData>(Encoding.UTF8.GetString(received.First(s => s.OpCode == 12).State));
            Assert.Equal(1, delta.players.Single(p => p.user_id == nakama.Session.UserId).sequence);

            TestGame.Await(matchmaking.LeaveMatchAsync());
            Assert.Equal(MatchmakingState.Idle, matchmaking.State);
        }
    }
}

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Interfaces;
using Models;
using Nakama;
using Network.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Reflex.Core;
using Services;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The project's own Metaserver/Nakama services against the in-process server stand-in.</summary>
    public class ServerTests
    {
        private static T Get<T>() => ProjectScope.Container.Resolve<T>();

        private static T Await<T>(Task<T> task)
        {
            Assert.True(TestGame.WaitUntil(() => task.IsCompleted), "task did not finish");
            return task.Result;
        }

        private static void Await(Task task) => Assert.True(TestGame.WaitUntil(() => task.IsCompleted), "task did not finish");

        private static string Start(string dataPath = null)
        {
            TestGame.StartServer();
            return TestGame.Start("TestStartup", dataPath);
        }

        private static string NewEmail() => "u" + Guid.NewGuid().ToString("N").Substring(0, 10) + "@example.com";

        private static JToken Data(MetaserverResponse response) => JObject.Parse(response.RawJson)["data"];

        [Fact]
        public void RegistrationSignsInAndTheTokenOpensLocations()
        {
            Start();
            var meta = Get<IMetaserverService>();
            var response = Await(meta.RegisterAsync(NewEmail(), "secret1", "tester"));

            Assert.True(response.Success, response.Error);
            Assert.Equal(201, response.StatusCode);
            Assert.True(meta.IsAuthenticated);
            Assert.Equal(meta.Token, PlayerPrefs.GetString("metaserver.token"));
            Assert.True(int.Parse(meta.UserId) > 0);

            var locations = Await(meta.GetAsync("/locations"));
            Assert.True(locations.Success, locations.Error);
            var types = JsonConvert.DeserializeObject<LocationListResponse>(locations.RawJson).data.ToDictionary(l => l.slug, l => l.type);
            Assert.Equal("shelter", types["shelter"]);
            Assert.True(GameLocationType.IsOffline(types["birch_grove"]));
            foreach (var slug in new[] { "dark_forest", "abandoned_mine", "raid_field" })
                Assert.True(GameLocationType.RequiresMatchmaking(types[slug]));
        }

        [Fact]
        public void LoginWithWrongPasswordGivesTheServerMessageAndTheRightOneSignsIn()
        {
            Start();
            var meta = Get<IMetaserverService>();
            var email = NewEmail();
            Assert.True(Await(meta.RegisterAsync(email, "secret1")).Success);
            var userId = meta.UserId;

            var wrong = Await(meta.LoginAsync(email, "secret2"));
            Assert.False(wrong.Success);
            Assert.Equal(401, wrong.StatusCode);
            Assert.Equal("Invalid credentials.", wrong.Error);
            Assert.False(meta.IsAuthenticated);

            Assert.True(Await(meta.LoginAsync(email.ToUpperInvariant(), "secret1")).Success);
            Assert.Equal(userId, meta.UserId);
        }

        [Fact]
        public void TakenEmailLoggedOutAndUnknownTokensAreRefused()
        {
            Start();
            var meta = Get<IMetaserverService>();
            var email = NewEmail();
            Assert.True(Await(meta.RegisterAsync(email, "secret1")).Success);

            var taken = Await(meta.RegisterAsync(email.ToUpperInvariant(), "other"));
            Assert.Equal(422, taken.StatusCode);
            Assert.Equal("The email has already been taken.", taken.Error);
            Assert.True(meta.IsAuthenticated);

            var oldToken = meta.Token;
            Assert.True(Await(meta.RefreshTokenAsync()).Success);
            Assert.NotEqual(oldToken, meta.Token);
            var refreshed = meta.Token;
            Assert.True(Await(meta.LogoutAsync()));

            foreach (var token in new[] { oldToken, refreshed, "not-a-token" })
            {
                PlayerPrefs.SetString("metaserver.token", token);
                var restored = new MetaserverService();
                var response = Await(restored.GetAsync("/content/catalog"));
                Assert.Equal(401, response.StatusCode);
                Assert.Equal("Unauthenticated.", response.Error);
                Assert.False(restored.IsAuthenticated);
            }
        }

        [Fact]
        public void DeviceSignInThenConfigsLoadIntoConfigService()
        {
            Start();
            var nakama = Get<INakamaService>();
            var configs = Get<IConfigService>();
            Assert.True(Await(nakama.AuthenticateAsync()));
            Assert.False(string.IsNullOrEmpty(nakama.Session.UserId));

            string Config(string type) => Await(nakama.GetConfigAsync(type));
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
        public void ProgressSavedToNakamaStorageLoadsAfterARestartAndNotForAnotherDevice()
        {
            var data = Start();
            Assert.True(Await(Get<INakamaService>().AuthenticateAsync()));
            var progress = Get<IPlayerProgressService>();
            progress.AddCoins(7);
            progress.AddItem("wood", 2);
            Assert.True(Await(progress.SaveProgressAsync()));

            Start(data);
            Assert.True(Await(Get<INakamaService>().AuthenticateAsync()));
            progress = Get<IPlayerProgressService>();
            Assert.True(Await(progress.LoadProgressAsync()));
            Assert.Equal(7, progress.PlayerProgress.Coins);
            Assert.Equal(2, progress.PlayerProgress.Inventory.Single(i => i.ItemId == "wood").Count);

            Start();
            Assert.True(Await(Get<INakamaService>().AuthenticateAsync()));
            progress = Get<IPlayerProgressService>();
            Assert.True(Await(progress.LoadProgressAsync()));
            Assert.Equal(0, progress.PlayerProgress.Coins);
        }

        [Fact]
        public void MatchmakingRefusesOfflineLocationsAndAcceptBeforeReady()
        {
            Start();
            var meta = Get<IMetaserverService>();
            Assert.True(Await(meta.GuestAsync()).Success);

            Assert.Equal("not_queued", (string)Data(Await(meta.GetAsync("/matchmaking/status")))["status"]);
            Assert.Equal(422, Await(meta.PostAsync("/matchmaking/queue", new { location_slug = "birch_grove" })).StatusCode);
            Assert.True(Await(meta.PostAsync("/matchmaking/queue", new { location_slug = "dark_forest" })).Success);
            Assert.Equal(409, Await(meta.PostAsync("/matchmaking/accept", null)).StatusCode);
            Assert.True(Await(meta.PostAsync("/matchmaking/cancel", null)).Success);
            Assert.Equal("not_queued", (string)Data(Await(meta.GetAsync("/matchmaking/status")))["status"]);
        }

        [Fact]
        public void AcceptedMatchJoinGetsDeltaUpdateForClientInputAndResultsAfterLeaving()
        {
            Start();
            var meta = Get<IMetaserverService>();
            var nakama = Get<INakamaService>();
            var matchmaking = Get<IMatchmakingService>();
            Assert.True(Await(meta.GuestAsync()).Success);
            Assert.True(Await(nakama.AuthenticateAsync()));

            Assert.True(Await(meta.PostAsync("/matchmaking/queue", new { location_slug = "raid_field" })).Success);
            Assert.Equal("queued", (string)Data(Await(meta.GetAsync("/matchmaking/status")))["status"]);
            Assert.Equal("ready", (string)Data(Await(meta.GetAsync("/matchmaking/status")))["status"]);
            var accept = Data(Await(meta.PostAsync("/matchmaking/accept", null))).ToObject<AcceptMatchResponse>();

            var metadata = new Dictionary<string, string> { ["session_token"] = accept.session_token, ["session_id"] = accept.session_id };
            Assert.True(Await(matchmaking.JoinMatchAsync(accept.nakama_match_id, metadata)));
            Assert.Equal(MatchmakingState.InMatch, matchmaking.State);
            var received = new ConcurrentQueue<IMatchState>();
            nakama.SocketClient.ReceivedMatchState += received.Enqueue;
            Assert.Equal("in_raid", Data(Await(meta.GetAsync("/results/" + accept.session_id)))["outcome"]);

            var input = new ClientInputData { sequence = 1, move_x = 1 };
            Await(nakama.SendClientInputAsync(accept.nakama_match_id, input, false));
            Assert.True(TestGame.WaitUntil(() => received.Any(s => s.OpCode == 12) && received.Any(s => s.OpCode == 10)));
            var delta = JsonUtility.FromJson<DeltaUpdateData>(Encoding.UTF8.GetString(received.First(s => s.OpCode == 12).State));
            var self = delta.players.Single(p => p.user_id == nakama.Session.UserId);
            Assert.Equal(1, self.sequence);
            Assert.Equal(100f, self.health);

            Await(matchmaking.LeaveMatchAsync());
            Assert.Equal(MatchmakingState.Idle, matchmaking.State);
            var result = JsonConvert.DeserializeObject<RaidResultResponse>(Await(meta.GetAsync("/results/" + accept.session_id)).RawJson);
            Assert.Equal("extracted", result.data.outcome);
            Assert.True(result.data.coins_gained > 0);
        }
    }
}

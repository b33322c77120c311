/*
 * Exercises the metaserver account flow against the server started in-process: registering, the
 * server's error replies, logging in again, and how the stored token in PlayerPrefs follows each
 * answer. The last part logs out, puts the old token back and lets a new service pick it up, so
 * the server's refusal has to clear it.
 */
using System;
using Interfaces;
using Services;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The project's own Metaserver/Nakama services against the in-process server stand-in.</summary>
    public class ServerTests
    {
        /// <summary>
        /// Starts the server and the TestStartup scene, optionally with a given data path, and
        /// returns the result of TestGame.Start.
        /// </summary>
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
            // A random 10-character hex part keeps every run's email new, so the first
            // registration cannot hit the taken-email case.
            var email = "u" + Guid.NewGuid().ToString("N").Substring(0, 10) + "@example.com";
            var registered = TestGame.Await(meta.RegisterAsync(email, "secret1", "tester"));
            Assert.True(registered.Success, registered.Error);
            // A successful registration stores the token under the metaserver.token PlayerPrefs
            // key.
            Assert.Equal(meta.Token, PlayerPrefs.GetString("metaserver.token"));
            var userId = meta.UserId;
            Assert.True(int.Parse(userId) > 0);

            // A taken email and a wrong password (401, no token sent) keep the sign-in, both with the server's message.
            var taken = TestGame.Await(meta.RegisterAsync(email, "other1"));
            // The error text is the server's own message, passed through unchanged.
            Assert.Equal(422, taken.StatusCode);
            Assert.Equal("The email has already been taken.", taken.Error);
            Assert.True(meta.IsAuthenticated);
            var wrong = TestGame.Await(meta.LoginAsync(email, "secret2"));
            Assert.False(wrong.Success);
            Assert.Equal("Invalid credentials.", wrong.Error);
            Assert.True(meta.IsAuthenticated);
            Assert.Equal(meta.Token, PlayerPrefs.GetString("metaserver.token"));

            Assert.True(TestGame.Await(meta.LoginAsync(email, "secret1")).Success);
            Assert.Equal(userId, meta.UserId);

            // A logged-out token restored at the next start is refused and forgotten.
            var token = meta.Token;
            Assert.True(TestGame.Await(meta.LogoutAsync()));
            // Writing the old token back makes a new service start signed in with it, as it would
            // after a restart.
            PlayerPrefs.SetString("metaserver.token", token);
            var restored = new MetaserverService();
            Assert.True(restored.IsAuthenticated);
            // The first authenticated request returns the server's refusal, and the service then
            // stops counting itself as signed in.
            var refused = TestGame.Await(restored.GetAsync("/loadouts"));
            Assert.Equal("Unauthenticated.", refused.Error);
            Assert.False(restored.IsAuthenticated);
        }
    }
}

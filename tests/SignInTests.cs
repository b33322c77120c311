/*
 * Boots the Boot scene against the in-process server and plays the auth screen through typed host
 * commands. Each flow's end is checked through the captured log, the UI tree text from Show, and
 * labels read straight from the auth screen's UIDocument. AtSignIn and AtHub are the shared
 * checkpoints. The first waits for the auth screen with no spinner; the second waits for the hub
 * with an authenticated user id and loaded configs. Several tests start again with the same data
 * folder to check what carries over: the stored session, the saved locale and the cached theme.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Ui.Auth;
using Ui.Boot;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace Tests
{
    /// <summary>Boot through the auth screen, Nakama sign-in and configs to the hub, as a player types it.</summary>
    public class SignInTests
    {
        /// <summary>
        /// StartServer keeps a running server when its arguments match, so accounts outlive a test.
        /// Ten hex characters of a new Guid give each registration a fresh email.
        /// </summary>
        private static string NewEmail() => "s" + Guid.NewGuid().ToString("N").Substring(0, 10) + "@example.com";

        /// <summary>An element of the auth screen's tree.</summary>
        private static T El<T>(string name) where T : VisualElement =>
            UnityEngine.Object.FindObjectOfType<AuthScreenController>(true).GetComponent<UIDocument>().rootVisualElement.Q<T>(name);

        /// <summary>
        /// Passing the log as the message prints everything logged when the wait times out.
        /// </summary>
        private static void AtSignIn()
        {
            Assert.True(TestGame.WaitForLog("показываем экран авторизации"), TestGame.Log);
            Assert.Null(UnityEngine.Object.FindFirstObjectByType<SpinnerLoader>());
            Assert.Contains("btn-guest", TestGame.Show());
        }

        private static void AtHub()
        {
            // Allows 30 seconds, since reaching the hub includes sign-in and loading every config.
            Assert.True(TestGame.WaitForLog("Показываем главное меню", 30f), TestGame.Log);
            // The user id must be 36 characters of hex and dashes, the length of a GUID in text
            // form.
            Assert.Matches(new Regex(@"UserId: [0-9a-f-]{36} IsAuthenticated: True"), TestGame.Log);
            Assert.Contains("Все конфиги успешно загружены", TestGame.Log);
            Assert.Null(UnityEngine.Object.FindFirstObjectByType<SpinnerLoader>());
            string shown = TestGame.Show();
            Assert.Contains("hub-root", shown);
            Assert.DoesNotContain("auth-root", shown);
        }

        [Fact]
        public void GuestReachesTheHubAndTheStoredTokenSkipsSignInOnTheNextStart()
        {
            TestGame.StartServer();
            string data = TestGame.Start("Boot");
            // The spinner shows from the start, before the auth screen replaces it.
            Assert.NotNull(UnityEngine.Object.FindFirstObjectByType<SpinnerLoader>());
            AtSignIn();
            Assert.Contains("[CustomLocaleSelector] GetStartupLocale returns null", TestGame.Log);
            TestGame.Run("click btn-guest");
            AtHub();
            Assert.Contains("Guest login successful", TestGame.Log);
            // Asking for a config name the server lacks yields null.
            Assert.Null(TestGame.Await(TestGame.Resolve<Interfaces.INakamaService>().GetConfigAsync("no_such_config")));

            // Same data folder, so the token stored by the guest sign-in takes the player to the
            // hub without the auth screen.
            TestGame.Start("Boot", data);
            AtHub();
            Assert.Contains("Метасервер: уже авторизован", TestGame.Log);
            Assert.DoesNotContain("показываем экран авторизации", TestGame.Log);
        }

        [Fact]
        public void RegisterReachesTheHub()
        {
            TestGame.StartServer();
            TestGame.Start("Boot");
            AtSignIn();
            TestGame.Run("click btn-register", "type register-email " + NewEmail(), "type register-password secret1",
                "type register-username Tester", "click btn-register-submit");
            AtHub();
            Assert.Contains("Registration successful", TestGame.Log);
        }

        [Fact]
        public void WrongPasswordShowsTheServerMessageThenTheRightOneReachesTheHub()
        {
            TestGame.StartServer();
            string email = NewEmail();
            TestGame.Start("TestStartup");
            // The account is created through the service from a non-UI scene, so the Boot run has
            // an existing email to log into.
            Assert.True(TestGame.Await(TestGame.Resolve<Interfaces.IMetaserverService>().RegisterAsync(email, "secret1")).Success);
            TestGame.Start("Boot");
            AtSignIn();
            TestGame.Run("type login-email " + email, "type login-password wrong12", "click btn-login-submit");
            // The failure message is the status text at the moment the wait gave up.
            Assert.True(TestGame.WaitUntil(() => El<Label>("status").text == "Invalid credentials."), El<Label>("status").text);
            Assert.True(El<Label>("status").ClassListContains("status-error"));
            // After a failed request both the submit and guest buttons are enabled again, so the
            // player can retry.
            Assert.True(El<Button>("btn-login-submit").enabledSelf && El<Button>("btn-guest").enabledSelf);

            TestGame.Run("type login-password secret1", "click btn-login-submit");
            AtHub();
            Assert.Contains("Login successful", TestGame.Log);
        }

        [Fact]
        public void AnAccountRegisteredBeforeAServerRestartLogsInAfterIt()
        {
            // A unique temp file per run, so the server's stored accounts come only from this
            // test.
            string storage = Path.Combine(Path.GetTempPath(), "game-server-" + Guid.NewGuid().ToString("N") + ".json");
            string email = NewEmail();
            // These arguments differ from the default ones, so StartServer replaces any running
            // server.
            TestGame.StartServer("--storage", storage);
            TestGame.Start("TestStartup");
            Assert.True(TestGame.Await(TestGame.Resolve<Interfaces.IMetaserverService>().RegisterAsync(email, "secret1")).Success);

            // Restarting with the same storage file means the login below can only succeed if the
            // account was written to and read back from that file.
            TestGame.StopServer();
            TestGame.StartServer("--storage", storage);
            TestGame.Start("Boot");
            AtSignIn();
            TestGame.Run("type login-email " + email, "type login-password secret1", "click btn-login-submit");
            AtHub();
        }

        [Fact]
        public void SignInChecksTheFieldsBeforeAnyRequestInTheRestoredLocale()
        {
            TestGame.StartServer();
            string data = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            // A PlayerPrefs.json in the data folder, written before boot, selects the "ru" locale.
            File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"), "{\"selected-locale\":\"ru\"}");
            TestGame.Start("Boot", data);
            AtSignIn();
            Assert.Contains("Restored locale from PlayerPrefs: \"ru\"", TestGame.Log);

            TestGame.Run("click btn-login-submit");
            Assert.Equal("Введите email и пароль", El<Label>("status").text);
            Assert.True(El<Label>("status").ClassListContains("status-error"));
            TestGame.Run("type login-email a@b.c", "click btn-login-submit");
            // UIHost.Type sets the email to blanks only, and the next submit still reports the
            // fields as empty.
            UIHost.Type("login-email", "   ");
            TestGame.Run("type login-password secret1", "click btn-login-submit");
            Assert.Equal("Введите email и пароль", El<Label>("status").text);

            TestGame.Run("click btn-register", "type register-password secret1", "click btn-register-submit");
            Assert.Equal("Введите email и пароль", El<Label>("register-status").text);
            TestGame.Run("type register-email a@b.c", "type register-password 12345", "click btn-register-submit");
            // A five-character password is rejected on the client; six is the minimum.
            Assert.Equal("Пароль должен быть не короче 6 символов", El<Label>("register-status").text);
            // None of these submits reached the server's auth endpoint.
            Assert.DoesNotContain("POST /auth", TestGame.Log);
            Assert.True(El<Button>("btn-register-submit").enabledSelf);
        }

        [Fact]
        public void AFailedThemeFetchFallsBackToTheCacheOrTheLocalAssets()
        {
            TestGame.StartServer();
            // The first run fetches the theme from the server and keeps the data folder for the
            // next start.
            string data = TestGame.Start("Boot");
            AtSignIn();
            Assert.Equal("theme_auth", El<VisualElement>("auth-bg").style.backgroundImage.texture?.name);

            // With the server down and the same folder, the theme must come from the cache written
            // by the first run.
            TestGame.StopServer();
            TestGame.Start("Boot", data);
            AtSignIn();
            Assert.Contains("используем кэш", TestGame.Log);
            Assert.Contains("UI тема загружена: 'Stand-in theme'", TestGame.Log);
            Assert.Equal("theme_auth", El<VisualElement>("auth-bg").style.backgroundImage.texture?.name);

            // The server stays stopped and the folder is new, so with neither server nor cache the
            // local background asset is used.
            TestGame.Start("Boot");
            AtSignIn();
            Assert.Contains("UI тема не загружена, используем локальные ассеты", TestGame.Log);
            Assert.Equal("auth_bg", El<VisualElement>("auth-bg").style.backgroundImage.texture?.name);
        }
    }
}

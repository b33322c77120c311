/*
 * Drives whole scenes through TestGame and checks the UI dump from TestGame.Show, the log,
 * PlayerPrefs and the components found in the scene. Each test first starts or stops the game
 * server, then starts a scene and sends UI commands through TestGame.Run, such as clicks, typing
 * and waits. Two helpers pick lines out of the dump: one finds a line by how it starts, the other
 * collects the boot spinner's tick lines. Screen size is static state, so the layout test restores
 * 1920 by 1080 even when an assert fails.
 */
using System.Linq;
using Interfaces;
using UI.Localizaton;
using Ui.Control;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Layout helpers, language components, debug displays, the test scene, the boot spinner.</summary>
    public class ComponentsTests
    {
        /// <summary>
        /// Returns the first dump line that starts, after its indentation, with the given text, or
        /// an empty string when none does, so the EndsWith checks fail instead of throwing.
        /// </summary>
        private static string Line(string start) => TestGame.Show().Split('\n').FirstOrDefault(l => l.TrimStart().StartsWith(start)) ?? "";

        /// <summary>
        /// Joins every dump line that holds "] Tick "; it gives an empty string when the spinner
        /// shows none, which the last spinner assert relies on.
        /// </summary>
        private static string Ticks() => string.Join("\n", TestGame.Show().Split('\n').Where(l => l.Contains("] Tick ")));

        [Fact]
        public void LayoutClassesFollowTheScreenAndTouchControlsHideOnDesktop()
        {
            TestGame.StopServer();
            TestGame.Start("MainMenu");
            // At the default 1920 by 1080 the container carries the landscape and desktop classes;
            // the wait is needed because the classes are set after the scene starts.
            Assert.True(TestGame.WaitUntil(() => Line("AuthScreen-container").EndsWith(".landscape .desktop")));
            try
            {
                Screen.width = 800;
                Screen.height = 1200;
                // EndsWith checks the order as well: after the resize the orientation class comes
                // after .desktop.
                Assert.True(TestGame.WaitUntil(() => Line("AuthScreen-container").EndsWith(".desktop .portrait")));
                // A square screen counts as landscape.
                Screen.width = 1200;
                Assert.True(TestGame.WaitUntil(() => Line("AuthScreen-container").EndsWith(".desktop .landscape")));
            }
            finally
            {
                Screen.width = 1920;
                Screen.height = 1080;
            }

            TestGame.Start("Shelter");
            var controls = Object.FindFirstObjectByType<UIController>();
            // On desktop the joystick is switched off after start, hence the wait; once it is off,
            // the mobile buttons must be inactive and the joystick must be gone from the dump.
            Assert.True(TestGame.WaitUntil(() => !controls.JoystickUIController.gameObject.activeSelf));
            Assert.False(controls.MobileButtonsUIController.gameObject.activeSelf);
            Assert.DoesNotContain("Joystick", TestGame.Show());
        }

        [Fact]
        public void LanguageButtonsSaveTheLocaleDisableTheCurrentOneAndRefreshItsName()
        {
            TestGame.StartServer();
            TestGame.Start("MainMenu");
            Assert.True(TestGame.WaitForLog("показываем экран авторизации"));
            // With English current, its button is disabled; clicking the Russian one must save ru
            // under selected-locale, disable that button and enable English again.
            Assert.Contains("locale-en (Button) (disabled)", TestGame.Show());

            TestGame.Run("click locale-ru");
            Assert.Equal("ru", PlayerPrefs.GetString("selected-locale"));
            Assert.Equal("Русский", Object.FindFirstObjectByType<RefreshCurrentLocale>().currentValue);
            Assert.Contains("locale-ru (Button) (disabled)", TestGame.Show());
            Assert.DoesNotContain("locale-en (Button) (disabled)", TestGame.Show());
        }

        [Fact]
        public void DebugDisplaysShowConfigBackendUserVersionAndTheMatchInTheOverlay()
        {
            TestGame.StartServer();
            TestGame.Start("Boot");
            Assert.True(TestGame.WaitForLog("показываем экран авторизации"));
            Assert.Contains("VersionText (TextMeshProUGUI) \"1.0.0d\"", TestGame.Show());
            Assert.Contains("BackendUrlText (TextMeshProUGUI) \"127.0.0.1\"", TestGame.Show());
            // The version text carries a suffix that the build version text lacks; the backend
            // text shows the server host.
            Assert.Contains("BuildVersionText (TextMeshProUGUI) \"1.0.0\"", TestGame.Show());

            TestGame.Run("click btn-guest");
            // Signing in as a guest loads values from the server into the debug texts; the wait
            // covers the round trip.
            Assert.True(TestGame.WaitUntil(() => TestGame.Show().Contains("SomeIntValue (TextMeshProUGUI) \"42\"")));
            string show = TestGame.Show();
            Assert.Contains("SomeStringValue (TextMeshProUGUI) \"Game server stand-in\"", show);
            Assert.Contains("\"ID:gem_chest\"", show);
            Assert.Contains("\"Reward Type:chest\"", show);

            Assert.True(TestGame.WaitForLog("Показываем главное меню") && TestGame.WaitForLog("[PlayerProgressService]"));
            TestGame.Run("click btn-start-game");
            Assert.True(TestGame.WaitForLog("Убежище готово"));
            // The user text must show the user id of the current Nakama session.
            string user = TestGame.Resolve<INakamaService>().Session.UserId;
            Assert.Contains($"UserText (TextMeshProUGUI) \"{user}\"", TestGame.Show());

            var matchmaking = TestGame.Resolve<IMatchmakingService>();
            Assert.True(TestGame.Await(matchmaking.JoinMatchAsync()));
            string id = matchmaking.CurrentMatch.MatchId;
            // Once a match is joined, the version text gains " | " and the first six characters of
            // the match id: with the id abcdef12 it reads "1.0.0d | abcdef".
            Assert.True(TestGame.WaitUntil(() => TestGame.Show().Contains($"VersionText (TextMeshProUGUI) \"1.0.0d | {id.Substring(0, 6)}\"")));
        }

        [Fact]
        public void TestSceneEchoesTheTypedTextOrSaysTheFieldIsEmpty()
        {
            TestGame.Start("TestStartup");
            // Commands run in order: type fills the field, then the click echoes it; type with no
            // text leaves the field empty, which brings up the empty-field message.
            TestGame.Run("type InputField Привет мир", "click SubmitButton");
            Assert.Contains("DisplayText (TextMeshProUGUI) \"Привет мир\"", TestGame.Show());
            TestGame.Run("type InputField", "click SubmitButton");
            Assert.Contains("DisplayText (TextMeshProUGUI) \"Поле ввода пустое!\"", TestGame.Show());
        }

        [Fact]
        public void BootSpinnerTicksAnimateUntilHidden()
        {
            TestGame.StartServer();
            TestGame.Start("Boot");
            TestGame.Run("wait 0.01");
            string first = Ticks();
            // After 0.01 seconds the dump holds 12 tick lines; 0.03 seconds later their text must
            // differ, which shows the ticks are animated.
            Assert.Equal(12, first.Split('\n').Length);
            TestGame.Run("wait 0.03");
            Assert.NotEqual(first, Ticks());
            Assert.True(TestGame.WaitForLog("показываем экран авторизации"));
            // Once sign-in is shown, the spinner is hidden and no tick line remains.
            Assert.Equal("", Ticks());
        }
    }
}

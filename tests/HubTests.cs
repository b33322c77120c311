/*
 * Takes the game from the server through sign-in into the hub, then clicks through the hub UI and
 * checks the dump, the log, PlayerPrefs, the selected locale and the active scene. ToHub returns
 * the data folder it used, so a test can start the game again in that folder and sign in by the
 * stored token; this is how saved progress and the chosen language are checked across a restart.
 * Server arguments set the latest version the server reports, and that version drives the update
 * badge, the update dialog and the blocks on starting a game or entering a raid.
 */
using System.Linq;
using Interfaces;
using Services;
using Shelter;
using Ui.Profile;
using Ui.Settings;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    /// <summary>The hub: start button, overlays, language, logout and the app update prompt.</summary>
    public class HubTests
    {
        /// <summary>The server, then the hub: signed in as a guest in a new data folder, by the stored token in a given one.</summary>
        private static string ToHub(string data = null, params string[] serverArgs)
        {
            // Tests pass the folder returned by TestGame.ToHub back in to restart the game with
            // the same stored token and settings.
            TestGame.StartServer(serverArgs);
            return TestGame.ToHub(data, signIn: data == null);
        }

        /// <summary>
        /// Includes inactive objects, so a hidden overlay is still found and gives false.
        /// </summary>
        private static bool Active<T>() where T : Component => Object.FindObjectOfType<T>(true).gameObject.activeSelf;

        /// <summary>
        /// Sign-in counts as shown only in the MainMenu scene, with the guest button in the dump.
        /// </summary>
        private static bool AuthShown() => SceneManager.GetActiveScene().name == "MainMenu" && TestGame.Show().Contains("btn-guest");

        [Fact]
        public void StartButtonOffersNewGameThenContinueWithLevelAndCoins()
        {
            string data = ToHub();
            Assert.Contains("Создан новый прогресс", TestGame.Log);
            // A fresh player sees the start label for a new game and the shelter hint.
            Assert.True(TestGame.WaitUntil(() => TestGame.Show().Contains("\"НАЧАТЬ ИГРУ\"")));
            Assert.Contains("\"Перейти в убежище\"", TestGame.Show());

            // Progress as a played game would leave it in Nakama storage.
            var service = TestGame.Resolve<IPlayerProgressService>();
            // Level 3 and 120 coins are set on the live progress and saved to the server before
            // the restart.
            service.PlayerProgress.Level = 3;
            service.AddCoins(120);
            Assert.True(TestGame.Await(service.SaveProgressAsync()));

            ToHub(data);
            Assert.True(TestGame.WaitUntil(() => TestGame.Show().Contains("\"ПРОДОЛЖИТЬ\"")));
            // The restart in the same folder loads that save: the start button now says continue,
            // and both the summary and the coin label show the saved level and coins.
            Assert.Contains("\"Уровень 3 · Монет 120\"", TestGame.Show());
            Assert.Contains("coins-text (Label) \"120\"", TestGame.Show());

            // With progress, start keeps it: no reset before the shelter loads.
            TestGame.Run("click btn-start-game");
            Assert.True(TestGame.WaitUntil(() => SceneManager.GetActiveScene().name == "Shelter"));
            Assert.DoesNotContain("Прогресс сброшен", TestGame.Log);
        }

        [Fact]
        public void StartResetsAndSavesAFreshPlayerThenLoadsShelter()
        {
            ToHub();
            TestGame.Run("click btn-start-game");
            Assert.True(TestGame.WaitUntil(() => SceneManager.GetActiveScene().name == "Shelter"));
            // A fresh player's start finds no save, resets the progress and saves it; the scene
            // change and the save line are both waited for.
            Assert.True(TestGame.WaitForLog("Прогресс сохранен успешно"));
            Assert.Contains("Сохранений нет, начинаем новую игру", TestGame.Log);
            Assert.Contains("Прогресс сброшен", TestGame.Log);

            // A save the server never gets is reported as failed.
            TestGame.StopServer();
            // With the server stopped, the save's task gives false.
            Assert.False(TestGame.Await(TestGame.Resolve<IPlayerProgressService>().SaveProgressAsync()));
        }

        [Fact]
        public void ProfileOpensFromTheMenuAndClosesByCrossOrBackdropOnly()
        {
            ToHub();
            TestGame.Run("click menu-btn");
            Assert.Contains("menu-profile", TestGame.Show());
            // A click outside the popup menu closes it.
            TestGame.Run("click news-list");
            Assert.DoesNotContain("menu-profile", TestGame.Show());
            TestGame.Run("click menu-btn", "click menu-profile");
            Assert.True(Active<ProfileOverlayController>());
            Assert.Contains("\"Уровень 1\"", TestGame.Show());
            Assert.DoesNotContain("menu-profile", TestGame.Show());

            // A click inside the overlay leaves it open; only the close cross or the backdrop
            // shuts it.
            TestGame.Run("click username");
            Assert.True(Active<ProfileOverlayController>());
            TestGame.Run("click profile-close");
            Assert.False(Active<ProfileOverlayController>());

            TestGame.Run("click menu-btn", "click menu-profile", "click profile-backdrop");
            Assert.False(Active<ProfileOverlayController>());
        }

        [Fact]
        public void SettingsMusicToggleKeepsItsStateAndLogoutReturnsToSignIn()
        {
            ToHub();
            TestGame.Run("click menu-btn", "click menu-settings");
            Assert.True(Active<SettingsOverlayController>());
            Assert.Contains(".settings-toggle-on", TestGame.Show());

            // Toggling the music off, closing settings and opening them again must show the toggle
            // off, so the state outlives the overlay; the log records the new value.
            TestGame.Run("click toggle-music-menu", "click settings-close", "click menu-btn", "click menu-settings");
            Assert.Contains("Музыка в меню: False", TestGame.Log);
            Assert.DoesNotContain(".settings-toggle-on", TestGame.Show());

            TestGame.Run("click btn-logout");
            Assert.True(TestGame.WaitUntil(AuthShown));
            // Logout must leave the stored token empty; the empty default also lets this pass when
            // the key is removed.
            Assert.Equal("", PlayerPrefs.GetString("metaserver.token", ""));
        }

        [Fact]
        public void HubLogoutClearsTheTokenAndShowsSignInAgain()
        {
            ToHub();
            TestGame.Run("click menu-btn", "click menu-logout");
            Assert.True(TestGame.WaitUntil(AuthShown));
            Assert.Contains("Токен очищен", TestGame.Log);
            Assert.Equal("", PlayerPrefs.GetString("metaserver.token", ""));
        }

        [Fact]
        public void LanguageSwitchWrapsRoundAndSurvivesARestart()
        {
            string data = ToHub();
            string first = LocalizationSettings.SelectedLocale.Identifier.Code;
            TestGame.Run("click menu-btn", "click menu-language");
            string second = LocalizationSettings.SelectedLocale.Identifier.Code;
            // One click moves to a different locale, and the menu closes afterwards.
            Assert.NotEqual(first, second);
            Assert.Contains("Локаль переключена: " + second, TestGame.Log);
            Assert.DoesNotContain("menu-language", TestGame.Show());

            ToHub(data);
            // After a restart in the same folder the chosen locale is kept, and one more click
            // returns to the first locale, so the switch wraps round.
            Assert.Equal(second, LocalizationSettings.SelectedLocale.Identifier.Code);
            TestGame.Run("click menu-btn", "click menu-language");
            Assert.Equal(first, LocalizationSettings.SelectedLocale.Identifier.Code);
        }

        [Fact]
        public void NewerServerVersionShowsBadgeAndModalBlocksStartAndLaterDismissesThatVersion()
        {
            // The server reports 9.9.9 as the latest version, newer than the 1.0.0 client, so the
            // hub shows the update dialog and the badge.
            ToHub(null, "--latest-version", "9.9.9");
            Assert.True(TestGame.WaitUntil(() => TestGame.Show().Contains("Новая версия: 9.9.9")));
            Assert.Contains("\"⬆\"", TestGame.Show());

            // Later closes the dialog but keeps the badge.
            TestGame.Run("click Позже");
            Assert.DoesNotContain("Новая версия", TestGame.Show());
            Assert.Contains("\"⬆\"", TestGame.Show());

            TestGame.Run("click btn-start-game");
            Assert.True(TestGame.WaitForLog("Старт заблокирован: доступно обновление"));
            // Start is refused while an update is pending: the scene stays MainMenu and the dialog
            // comes back.
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Assert.Contains("Новая версия: 9.9.9", TestGame.Show());

            TestGame.Run("click Обновить");
            // The update button opens the Windows download of 9.9.9 on the server, and the log
            // records the address.
            Assert.Contains("OpenURL: http://127.0.0.1:8000/downloads/game-9.9.9-windows.zip", TestGame.Log);

            // The periodic re-check finds the same version: no new prompt after "Позже"; the badge re-opens it.
            TestGame.Run("click Позже");
            // Advancing one frame by 300 seconds lets the periodic version check run again.
            EngineHost.Frame(300f);
            // Split gives 3 pieces when the text occurs twice: once from the first check and once
            // from the re-check.
            Assert.True(TestGame.WaitUntil(() => TestGame.Log.Split("доступно обновление: 1.0.0 -> 9.9.9").Length == 3));
            // The re-check finds the dismissed version, so no dialog opens, while the badge still
            // reopens it.
            Assert.DoesNotContain("Новая версия", TestGame.Show());
            TestGame.Run("click ⬆");
            Assert.Contains("Новая версия: 9.9.9", TestGame.Show());
        }

        [Fact]
        public void PendingUpdateBlocksRaidEntryInTheShelter()
        {
            TestGame.StartServer("--latest-version", "9.9.9");
            TestGame.Start("Shelter");
            Assert.True(TestGame.WaitForLog("Убежище готово") && TestGame.WaitForLog("доступно обновление"));
            // Later closes the dialog, so only the raid block can bring it back.
            TestGame.Run("click Позже");

            var zone = Object.FindObjectsOfType<RaidEntryZone>().First(z => z.LocationSlug == "dark_forest");
            // The player is placed on the dark_forest entry zone; the raid must be refused, the
            // scene must stay Shelter and the update dialog must show again.
            GameObject.FindGameObjectWithTag("Player").transform.position = zone.transform.position;
            Assert.True(TestGame.WaitForLog("Вход в рейд заблокирован: доступно обновление", 5f));
            Assert.Equal("Shelter", SceneManager.GetActiveScene().name);
            Assert.Contains("Новая версия: 9.9.9", TestGame.Show());
        }
    }
}

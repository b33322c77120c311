/*
 * Loads the GameMenu UXML into the attached UIDocument; one frame later it finds the overlay and
 * buttons, wires clicks and localized labels, hides the overlay and starts listening for the Menu
 * input action. Opening and closing only toggle a "hidden" USS class on the overlay, and
 * ToggleMenu does nothing until that delayed setup has finished. The logout and shelter handlers
 * share one busy flag, so only one of them runs at a time, and both leave any current match before
 * loading another scene. OnDisable disposes the input actions, and a later enable runs the whole
 * setup again.
 */
using System.Collections;
using Interfaces;
using Reflex.Attributes;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;

namespace Ui
{
    [RequireComponent(typeof(UIDocument))]
    public class GameMenuController : MonoBehaviour
    {
        /// <summary>
        /// TABLE names the localization string table that the three LocalizedString keys below are
        /// read from.
        /// </summary>
        private const string TAG = "GameMenu";
        private const string TABLE = "GameStrings";

        /// <summary>
        /// Injected by Reflex. matchmakingService is null-checked before each use, so the handlers
        /// still load their scene when none is bound.
        /// </summary>
        [Inject] private IMetaserverService metaserverService;
        [Inject] private IMatchmakingService matchmakingService;

        private VisualElement overlay;
        private Button btnLogout;
        private Button btnShelter;
        private Button btnClose;
        private Label titleLabel;

        /// <summary>
        /// The StringChanged handler for each string is added in InitAfterFrame and writes the
        /// translated text into its element, including after a locale change.
        /// </summary>
        private readonly LocalizedString localizedTitle = new(TABLE, "menu.title");
        private readonly LocalizedString localizedLogout = new(TABLE, "menu.logout");
        private readonly LocalizedString localizedClose = new(TABLE, "menu.close");

        private PlayerInput inputActions;

        /// <summary>
        /// The logout and shelter handlers set isProcessing and clear it only when they fail; when
        /// they succeed they load another scene instead.
        /// </summary>
        private bool isProcessing;
        private bool isInitialized;

        private void OnEnable()
        {
            Common.Logging.Logger.Debug("OnEnable called", TAG);

            var document = GetComponent<UIDocument>();
            // Falls back to Resources/UI/PanelSettings when none is set. If that asset or the UXML
            // is missing, the coroutine never starts and ToggleMenu only logs a warning.
            if (document.panelSettings == null)
            {
                var panelSettings = Resources.Load<PanelSettings>("UI/PanelSettings");
                if (panelSettings == null)
                {
                    Common.Logging.Logger.Error("PanelSettings not found in Resources/UI/", TAG);
                    return;
                }

                document.panelSettings = panelSettings;
            }

            var visualTree = Resources.Load<VisualTreeAsset>("UI/GameMenu");
            if (visualTree == null)
            {
                Common.Logging.Logger.Error("GameMenu.uxml not found in Resources/UI/", TAG);
                return;
            }

            document.visualTreeAsset = visualTree;

            StartCoroutine(InitAfterFrame(document));
        }

        private IEnumerator InitAfterFrame(UIDocument doc)
        {
            // Queries wait one frame so that the tree assigned in OnEnable has been built under
            // rootVisualElement.
            yield return null;

            var root = doc.rootVisualElement;
            Common.Logging.Logger.Debug($"Root childCount: {root.childCount}", TAG);

            overlay = root.Q("menu-overlay");
            btnLogout = root.Q<Button>("btn-logout");
            btnShelter = root.Q<Button>("btn-shelter");
            btnClose = root.Q<Button>("btn-close");
            titleLabel = root.Q<Label>("menu-title");

            Common.Logging.Logger.Debug($"overlay={overlay != null}, btnLogout={btnLogout != null}, btnShelter={btnShelter != null}, btnClose={btnClose != null}", TAG);

            // Only the overlay is required: without it setup stops here and isInitialized stays
            // false. btnShelter is optional.
            if (overlay == null)
            {
                Common.Logging.Logger.Error("menu-overlay not found in UXML!", TAG);
                yield break;
            }

            btnLogout.clicked += () => OnLogoutClicked();
            if (btnShelter != null) btnShelter.clicked += () => OnShelterClicked();
            btnClose.clicked += CloseMenu;

            localizedTitle.StringChanged += s => { if (titleLabel != null) titleLabel.text = s; };
            localizedLogout.StringChanged += s => { if (btnLogout != null) btnLogout.text = s; };
            localizedClose.StringChanged += s => { if (btnClose != null) btnClose.text = s; };

            // The menu starts closed, and the "hidden" class is the only open/closed state that
            // ToggleMenu reads.
            overlay.AddToClassList("hidden");

            // Only the UI action map is enabled, and each performed Menu action toggles the menu.
            inputActions = new PlayerInput();
            inputActions.UI.Menu.performed += OnMenuInput;
            inputActions.UI.Enable();

            // Set last, so ToggleMenu cannot act before the buttons, strings and input are wired.
            isInitialized = true;

            Common.Logging.Logger.Info("GameMenu initialized successfully", TAG);
        }

        private void OnDisable()
        {
            if (inputActions != null)
            {
                inputActions.UI.Menu.performed -= OnMenuInput;
                inputActions.UI.Disable();
                inputActions.Dispose();
                inputActions = null;
            }
            isInitialized = false;
        }

        private void OnMenuInput(InputAction.CallbackContext ctx)
        {
            Common.Logging.Logger.Debug("ESC pressed!", TAG);
            ToggleMenu();
        }

        public void ToggleMenu()
        {
            if (!isInitialized || overlay == null)
            {
                Common.Logging.Logger.Warning("ToggleMenu called but not initialized", TAG);
                return;
            }

            // Example: with "hidden" present, the menu opens by removing the class; the next call
            // finds it absent and closes the menu by adding it back.
            if (overlay.ClassListContains("hidden"))
                OpenMenu();
            else
                CloseMenu();
        }

        private void OpenMenu()
        {
            Common.Logging.Logger.Debug("Opening menu", TAG);
            overlay.RemoveFromClassList("hidden");
        }

        private void CloseMenu()
        {
            overlay.AddToClassList("hidden");
        }

        private async System.Threading.Tasks.Task OnLogoutClicked()
        {
            if (isProcessing) return;
            isProcessing = true;

            try
            {
                Common.Logging.Logger.Info("Выход из аккаунта...", TAG);
                // Order: leave the match if in one, log out, then load MainMenu. Any exception
                // skips the remaining steps and clears isProcessing so the user can try again.
                if (matchmakingService != null && matchmakingService.IsInMatch())
                {
                    await matchmakingService.LeaveMatchAsync();
                    Common.Logging.Logger.Info("Покинули матч", TAG);
                }
                await metaserverService.LogoutAsync();
                Common.Logging.Logger.Info("Разлогинились, переход на экран авторизации", TAG);
                SceneManager.LoadScene("MainMenu");
            }
            catch (System.Exception e)
            {
                Common.Logging.Logger.Error("Ошибка при выходе: " + e.Message, TAG);
                isProcessing = false;
            }
        }

        /// <summary>
        /// Same flow as logout but without the metaserver call, and it ends in the Shelter scene.
        /// </summary>
        private async System.Threading.Tasks.Task OnShelterClicked()
        {
            if (isProcessing) return;
            isProcessing = true;

            try
            {
                Common.Logging.Logger.Info("Возврат на ферму...", TAG);
                if (matchmakingService != null && matchmakingService.IsInMatch())
                {
                    await matchmakingService.LeaveMatchAsync();
                    Common.Logging.Logger.Info("Покинули матч", TAG);
                }
                SceneManager.LoadScene("Shelter");
            }
            catch (System.Exception e)
            {
                Common.Logging.Logger.Error("Ошибка при возврате на ферму: " + e.Message, TAG);
                isProcessing = false;
            }
        }
    }
}

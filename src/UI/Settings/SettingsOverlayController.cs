/*
 * Loads the settings overlay UXML on each enable, queries its elements right away and registers
 * click callbacks on them; each element is optional and is skipped when absent. Show and Close
 * activate and deactivate the GameObject, and Close also raises OnClosed. The music toggle only
 * flips a local flag and a USS class, reset and delete only log, and logout signs out through the
 * metaserver service when one is injected, then loads the MainMenu scene.
 */
using Ui;
using Interfaces;
using Reflex.Attributes;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.SceneManagement;

namespace Ui.Settings
{
    [RequireComponent(typeof(UIDocument))]
    public class SettingsOverlayController : MonoBehaviour
    {
        private const string TAG = "SettingsOverlay";

        [Inject] private IMetaserverService metaserverService;

        private VisualElement root;
        private Label closeBtn;
        private VisualElement toggleMusicMenu;
        private VisualElement btnResetProfile;
        private VisualElement btnDeleteAccount;
        private VisualElement btnLogout;

        /// <summary>
        /// The flag lives on the component, so it survives Close/Show cycles, and QueryElements
        /// reapplies it to the toggle's class on each enable.
        /// </summary>
        private bool musicMenuEnabled = true;

        public event System.Action OnClosed;

        private void OnEnable()
        {
            var doc = GetComponent<UIDocument>();
            if (doc.panelSettings == null)
                doc.panelSettings = Resources.Load<PanelSettings>("UI/PanelSettings");

            var visualTree = Resources.Load<VisualTreeAsset>("UI/SettingsOverlay");
            if (visualTree == null)
            {
                Common.Logging.Logger.Error("SettingsOverlay.uxml not found", TAG);
                return;
            }
            doc.visualTreeAsset = visualTree;

            // Each enable queries and binds again on the freshly loaded tree.
            root = doc.rootVisualElement;
            QueryElements();
            BindEvents();
        }

        private void QueryElements()
        {
            closeBtn = root.Q<Label>("settings-close");
            toggleMusicMenu = root.Q("toggle-music-menu");
            toggleMusicMenu?.EnableInClassList("settings-toggle-on", musicMenuEnabled);
            btnResetProfile = root.Q("btn-reset-profile");
            btnDeleteAccount = root.Q("btn-delete-account");
            btnLogout = root.Q("btn-logout");
        }

        private void BindEvents()
        {
            closeBtn?.RegisterCallback<ClickEvent>(_ => Close());

            var backdrop = root.Q("settings-backdrop");
            backdrop?.RegisterCallback<ClickEvent>(evt =>
            {
                // Only clicks whose target is the backdrop itself close the overlay; clicks on
                // child elements bubble up with their own target and are ignored.
                if (evt.target == backdrop)
                    Close();
            });

            toggleMusicMenu?.RegisterCallback<ClickEvent>(_ => ToggleMusicMenu());
            btnResetProfile?.RegisterCallback<ClickEvent>(_ => Common.Logging.Logger.Info("Сброс профиля запрошен", TAG));
            btnDeleteAccount?.RegisterCallback<ClickEvent>(_ => Common.Logging.Logger.Info("Удаление аккаунта запрошено", TAG));
            btnLogout?.RegisterCallback<ClickEvent>(_ => OnLogoutClicked());
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Close()
        {
            // When a handler calls Show again, the object is reactivated, which runs OnEnable and
            // reloads the UXML.
            gameObject.SetActive(false);
            OnClosed?.Invoke();
        }

        private void ToggleMusicMenu()
        {
            musicMenuEnabled = !musicMenuEnabled;
            toggleMusicMenu?.EnableInClassList("settings-toggle-on", musicMenuEnabled);
            Common.Logging.Logger.Debug($"Музыка в меню: {musicMenuEnabled}", TAG);
        }

        private void OnLogoutClicked()
        {
            OnLogout();
        }

        private async System.Threading.Tasks.Task OnLogout()
        {
            Common.Logging.Logger.Info("Выход из аккаунта...", TAG);
            // Without an injected service the logout call is skipped and the scene still loads.
            if (metaserverService != null)
                await metaserverService.LogoutAsync();
            SceneManager.LoadScene("MainMenu");
        }
    }
}

/*
 * Drives the sign-in screen built from a UXML tree loaded from Resources. Each enable loads panel
 * settings and the tree, looks up named elements, sets the background, wires click handlers,
 * subscribes localized strings and shows the main panel. Submit handlers validate input, lock the
 * submit buttons and call the metaserver service. On failure they report an error in that panel's
 * status label and unlock; on success they hide this object and raise OnAuthSuccess. Panels are
 * switched by toggling a hidden class, and lookups that find nothing leave fields null, which the
 * binding and status helpers tolerate.
 */
using System;
using System.Threading.Tasks;
using Common.Logging;
using Interfaces;
using Reflex.Attributes;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using UnityEngine.UIElements;
using Logger = Common.Logging.Logger;

namespace Ui.Auth
{
    /// <summary>
    /// Controller for the authentication screen.
    /// Main panel shows first, register panel is accessible via link.
    /// </summary>
    [RequireComponent(typeof(UIDocument))]
    public class AuthScreenController : MonoBehaviour
    {
        private const string TAG = "AuthScreen";
        private const string TABLE = "GameStrings";

        /// <summary>
        /// Used by all three submit handlers; the result's Success and Error drive the status
        /// label, and UserId is read only for logging after success.
        /// </summary>
        [Inject] private IMetaserverService metaserverService;
        /// <summary>
        /// Optional; without it, or before its theme is loaded, SetupBackground uses the bundled
        /// auth_bg texture.
        /// </summary>
        [Inject] private IThemeService themeService;

        // Localized strings
        private readonly LocalizedString lsTitle = new LocalizedString(TABLE, "auth.title");
        /// <summary>
        /// Each entry names a key in the GameStrings table; those passed to BindLocalizedStrings
        /// update their element whenever the string changes, and the status ones are resolved on
        /// demand with GetLocalizedString.
        /// </summary>
        private readonly LocalizedString lsSubtitle = new LocalizedString(TABLE, "auth.subtitle");
        private readonly LocalizedString lsLogin = new LocalizedString(TABLE, "auth.login");
        private readonly LocalizedString lsRegister = new LocalizedString(TABLE, "auth.register");
        private readonly LocalizedString lsGuest = new LocalizedString(TABLE, "auth.guest");
        private readonly LocalizedString lsSignIn = new LocalizedString(TABLE, "auth.sign_in");
        private readonly LocalizedString lsCreateAccount = new LocalizedString(TABLE, "auth.create_account");
        private readonly LocalizedString lsBack = new LocalizedString(TABLE, "auth.back");
        private readonly LocalizedString lsEmail = new LocalizedString(TABLE, "auth.email");
        private readonly LocalizedString lsPassword = new LocalizedString(TABLE, "auth.password");
        private readonly LocalizedString lsUsername = new LocalizedString(TABLE, "auth.username");
        private readonly LocalizedString lsLoggingIn = new LocalizedString(TABLE, "auth.logging_in");
        private readonly LocalizedString lsRegistering = new LocalizedString(TABLE, "auth.registering");
        private readonly LocalizedString lsStarting = new LocalizedString(TABLE, "auth.starting");
        private readonly LocalizedString lsFillAll = new LocalizedString(TABLE, "auth.fill_all");
        private readonly LocalizedString lsFillEmailPass = new LocalizedString(TABLE, "auth.fill_email_password");
        private readonly LocalizedString lsPasswordMin = new LocalizedString(TABLE, "auth.password_min");
        private readonly LocalizedString lsLoginFailed = new LocalizedString(TABLE, "auth.login_failed");
        private readonly LocalizedString lsRegisterFailed = new LocalizedString(TABLE, "auth.register_failed");
        private readonly LocalizedString lsGuestFailed = new LocalizedString(TABLE, "auth.guest_failed");

        // Panels
        private VisualElement root;
        /// <summary>
        /// SetPanel dereferences all three panels, so each must be present in the UXML.
        /// </summary>
        private VisualElement mainPanel;
        private VisualElement loginPanel;
        private VisualElement registerPanel;
        private VisualElement authBg;

        // Main panel
        private Button btnLoginSubmit;
        private Button btnGuest;
        /// <summary>
        /// A Label rather than a Button; it gets a click callback only when the auth-register-row
        /// container is absent.
        /// </summary>
        private Label btnRegisterLink;
        private TextField loginEmail;
        private TextField loginPassword;

        // Login panel
        private Button btnLoginPanelSubmit;
        /// <summary>
        /// These mirror the main panel's email and password fields and feed the same OnLoginSubmit
        /// handler, paired with their own status label.
        /// </summary>
        private Button btnLoginBack;
        private TextField loginEmailPanel;
        private TextField loginPasswordPanel;

        // Register panel
        private Button btnRegisterSubmit;
        private Button btnRegisterBack;
        private TextField registerEmail;
        private TextField registerPassword;
        private TextField registerUsername;

        // Labels
        private Label titleLabel;
        private Label subtitleLabel;
        private Label loginTitleLabel;
        private Label registerTitleLabel;
        /// <summary>
        /// Status labels are per panel; statusLabel and registerStatusLabel are emptied each time
        /// their panel is shown.
        /// </summary>
        private Label statusLabel;
        private Label loginStatusLabel;
        private Label registerStatusLabel;

        /// <summary>Fires when auth succeeds — caller should proceed to next step.</summary>
        public event Action OnAuthSuccess;

        private void OnEnable()
        {
            var uiDocument = GetComponent<UIDocument>();

            // A PanelSettings assigned in the inspector wins; the Resources copy is loaded only
            // when none is set, and without either the screen is left unbuilt.
            if (uiDocument.panelSettings == null)
            {
                var panelSettings = Resources.Load<PanelSettings>("UI/PanelSettings");
                if (panelSettings == null)
                {
                    Logger.Error("PanelSettings not found in Resources/UI/", TAG);
                    return;
                }
                uiDocument.panelSettings = panelSettings;
            }

            var visualTree = Resources.Load<VisualTreeAsset>("UI/AuthScreen");
            if (visualTree == null)
            {
                Logger.Error("AuthScreen.uxml not found in Resources/UI/", TAG);
                return;
            }

            // root is read after this assignment so that the queries below run against the tree
            // built from AuthScreen.
            uiDocument.visualTreeAsset = visualTree;
            root = uiDocument.rootVisualElement;

            // Order matters: elements must be queried before backgrounds, handlers and strings are
            // attached to them, and ShowMainPanel runs last to hide the other panels.
            QueryElements();
            SetupBackground();
            BindButtons();
            BindLocalizedStrings();
            ShowMainPanel();
        }

        private void QueryElements()
        {
            // Q returns null for a missing name or a different element type, leaving that field
            // null instead of throwing.
            mainPanel = root.Q("main-panel");
            loginPanel = root.Q("login-panel");
            registerPanel = root.Q("register-panel");
            authBg = root.Q("auth-bg");

            btnLoginSubmit = root.Q<Button>("btn-login-submit");
            btnGuest = root.Q<Button>("btn-guest");
            btnRegisterLink = root.Q<Label>("btn-register");
            loginEmail = root.Q<TextField>("login-email");
            loginPassword = root.Q<TextField>("login-password");

            btnLoginPanelSubmit = root.Q<Button>("btn-login-panel-submit");
            btnLoginBack = root.Q<Button>("btn-login-back");
            loginEmailPanel = root.Q<TextField>("login-email-panel");
            loginPasswordPanel = root.Q<TextField>("login-password-panel");

            btnRegisterSubmit = root.Q<Button>("btn-register-submit");
            btnRegisterBack = root.Q<Button>("btn-register-back");
            registerEmail = root.Q<TextField>("register-email");
            registerPassword = root.Q<TextField>("register-password");
            registerUsername = root.Q<TextField>("register-username");

            titleLabel = root.Q<Label>("title");
            subtitleLabel = root.Q<Label>("subtitle");
            loginTitleLabel = root.Q<Label>("login-title");
            registerTitleLabel = root.Q<Label>("register-title");
            statusLabel = root.Q<Label>("status");
            loginStatusLabel = root.Q<Label>("login-status");
            registerStatusLabel = root.Q<Label>("register-status");
        }

        private void SetupBackground()
        {
            if (authBg == null) return;

            // The theme background takes priority; if the theme has no auth entry, control falls
            // through to the bundled texture, and if that is missing too the element keeps its
            // UXML style.
            if (themeService != null && themeService.IsLoaded)
            {
                var bg = themeService.GetBackground("auth");
                if (bg != null)
                {
                    authBg.style.backgroundImage = new StyleBackground(bg);
                    return;
                }
            }

            var fallback = Resources.Load<Texture2D>("UI/Backgrounds/auth_bg");
            if (fallback != null)
                authBg.style.backgroundImage = new StyleBackground(fallback);
        }

        private void BindButtons()
        {
            // Main panel: Login
            btnLoginSubmit.clicked += () => OnLoginSubmit(loginEmail, loginPassword, statusLabel);
            // The click lambdas start the async handlers without awaiting them; each runs
            // synchronously up to its service call and resumes when that call completes.
            btnGuest.clicked += () => OnGuestClicked();

            // Main panel: Register link (entire row is clickable)
            var authRegisterRow = root.Q("", "auth-register-row");
            // When the row exists, a Clickable manipulator makes the whole row respond and the
            // label gets no separate callback, so one click opens the register panel once.
            if (authRegisterRow != null)
            {
                authRegisterRow.AddManipulator(new Clickable(() => ShowRegisterPanel()));
            }
            else if (btnRegisterLink != null)
            {
                btnRegisterLink.RegisterCallback<ClickEvent>(_ => ShowRegisterPanel());
            }

            // Login panel
            if (btnLoginPanelSubmit != null)
                btnLoginPanelSubmit.clicked += () => OnLoginSubmit(loginEmailPanel, loginPasswordPanel, loginStatusLabel);
            if (btnLoginBack != null)
                btnLoginBack.clicked += () => ShowMainPanel();

            // Register panel
            btnRegisterSubmit.clicked += () => OnRegisterSubmit();
            // These two, like btnLoginSubmit and btnGuest above, are dereferenced without a null
            // check, so the UXML must define them.
            btnRegisterBack.clicked += () => ShowMainPanel();
        }

        private void BindLocalizedStrings()
        {
            BindLabel(lsTitle, titleLabel);
            BindLabel(lsSubtitle, subtitleLabel);
            BindLabel(lsLogin, loginTitleLabel);
            BindLabel(lsRegister, registerTitleLabel);
            BindButton(lsSignIn, btnLoginSubmit);
            BindButton(lsGuest, btnGuest);
            BindButton(lsCreateAccount, btnRegisterSubmit);
            BindButton(lsBack, btnRegisterBack);
            // Both back buttons share one LocalizedString, which simply gets two StringChanged
            // subscribers.
            BindButton(lsBack, btnLoginBack);

            BindPlaceholder(lsEmail, loginEmail);
            BindPlaceholder(lsPassword, loginPassword);
            BindPlaceholder(lsEmail, loginEmailPanel);
            BindPlaceholder(lsPassword, loginPasswordPanel);
            BindPlaceholder(lsEmail, registerEmail);
            BindPlaceholder(lsPassword, registerPassword);
            BindPlaceholder(lsUsername, registerUsername);
        }

        private void BindLabel(LocalizedString ls, Label label)
        {
            if (label == null) return;
            // Subscribing to StringChanged makes the localization package deliver the current
            // translation and again after each locale change, so no explicit initial text
            // assignment is needed.
            ls.StringChanged += (s) => label.text = s;
        }

        private void BindButton(LocalizedString ls, Button btn)
        {
            if (btn == null) return;
            ls.StringChanged += (s) => btn.text = s;
        }

        private void BindPlaceholder(LocalizedString ls, TextField field)
        {
            if (field == null) return;
            // Placeholder text is set through textEdition and shows only while the field is empty.
            ls.StringChanged += (s) => field.textEdition.placeholder = s;
        }

        // ---- Panel switching ----

        private void ShowMainPanel()
        {
            SetPanel(mainPanel);
            ClearStatus(statusLabel);
        }

        private void ShowRegisterPanel()
        {
            SetPanel(registerPanel);
            ClearStatus(registerStatusLabel);
            // Puts the caret in the first registration field right after switching.
            registerEmail.Focus();
        }

        private void SetPanel(VisualElement active)
        {
            // A panel gets the hidden class unless it is the requested one, so passing
            // registerPanel hides the main and login panels and shows register.
            mainPanel.EnableInClassList("hidden", active != mainPanel);
            loginPanel.EnableInClassList("hidden", active != loginPanel);
            registerPanel.EnableInClassList("hidden", active != registerPanel);
        }

        // ---- Authentication handlers ----

        private async Task OnLoginSubmit(TextField emailField, TextField passwordField, Label statusLbl)
        {
            var email = emailField.value.Trim();
            var password = passwordField.value;

            // Validation failures return before any button is disabled, so the form stays usable.
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
            {
                ShowLocalizedStatus(statusLbl, lsFillEmailPass, isError: true);
                return;
            }

            // Buttons stay disabled until the service answers; on success they are not re-enabled,
            // because the whole object is deactivated instead.
            SetInteractable(false);
            ShowLocalizedStatus(statusLbl, lsLoggingIn);

            var result = await metaserverService.LoginAsync(email, password);

            if (result.Success)
            {
                Logger.Info($"Login successful (userId={metaserverService.UserId})", TAG);
                HandleAuthSuccess();
            }
            else
            {
                ShowStatus(statusLbl, result.Error, lsLoginFailed, isError: true);
                SetInteractable(true);
            }
        }

        private async Task OnRegisterSubmit()
        {
            var email = registerEmail.value.Trim();
            var password = registerPassword.value;
            var username = registerUsername.value.Trim();

            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
            {
                ShowLocalizedStatus(registerStatusLabel, lsFillEmailPass, isError: true);
                return;
            }

            // The six-character minimum applies only to registration: five characters are rejected
            // and six pass, while login accepts any non-empty password.
            if (password.Length < 6)
            {
                ShowLocalizedStatus(registerStatusLabel, lsPasswordMin, isError: true);
                return;
            }

            SetInteractable(false);
            ShowLocalizedStatus(registerStatusLabel, lsRegistering);

            // A username that is empty after trimming is sent as null rather than as an empty
            // string.
            var result = await metaserverService.RegisterAsync(email, password,
                string.IsNullOrEmpty(username) ? null : username);

            if (result.Success)
            {
                Logger.Info($"Registration successful (userId={metaserverService.UserId})", TAG);
                HandleAuthSuccess();
            }
            else
            {
                ShowStatus(registerStatusLabel, result.Error, lsRegisterFailed, isError: true);
                SetInteractable(true);
            }
        }

        private async Task OnGuestClicked()
        {
            // Guest sign-in needs no input, so it skips validation and goes straight to locking
            // the buttons and calling the service.
            SetInteractable(false);
            ShowLocalizedStatus(statusLabel, lsStarting);

            var result = await metaserverService.GuestAsync();

            if (result.Success)
            {
                Logger.Info($"Guest login successful (userId={metaserverService.UserId})", TAG);
                HandleAuthSuccess();
            }
            else
            {
                ShowStatus(statusLabel, result.Error, lsGuestFailed, isError: true);
                SetInteractable(true);
            }
        }

        private void HandleAuthSuccess()
        {
            // Deactivating first hides the screen before subscribers run; re-enabling the object
            // later runs OnEnable again and rebuilds the UI.
            gameObject.SetActive(false);
            OnAuthSuccess?.Invoke();
        }

        private void SetInteractable(bool interactable)
        {
            // The back buttons and the register link are not disabled, so panels can still be
            // switched while a request is pending.
            btnLoginSubmit?.SetEnabled(interactable);
            btnGuest?.SetEnabled(interactable);
            btnLoginPanelSubmit?.SetEnabled(interactable);
            btnRegisterSubmit?.SetEnabled(interactable);
        }

        private void ShowLocalizedStatus(Label label, LocalizedString ls, bool isError = false)
        {
            if (label == null) return;
            label.text = ls.GetLocalizedString();
            // The status-error class is set or removed on every call, so a progress message shown
            // after an error loses the error styling.
            label.EnableInClassList("status-error", isError);
        }

        /// <summary>
        /// Server text takes priority: with a null or empty Error, the localized fallback key is
        /// resolved; otherwise the server's message is shown as is.
        /// </summary>
        private void ShowStatus(Label label, string serverError, LocalizedString fallback, bool isError = false)
        {
            if (label == null) return;
            label.text = !string.IsNullOrEmpty(serverError) ? serverError : fallback.GetLocalizedString();
            label.EnableInClassList("status-error", isError);
        }

        private void ClearStatus(Label label)
        {
            if (label == null) return;
            label.text = "";
            label.RemoveFromClassList("status-error");
        }
    }
}

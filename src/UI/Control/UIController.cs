/*
 * On mobile, shows either the landscape or the portrait layout object, based on the screen's
 * aspect, and re-applies this whenever the screen size changes. On other platforms, Start hides
 * both layouts and the joystick and button controllers once, and Update does nothing. When neither
 * layout is assigned, the joystick and buttons are shown directly instead.
 */
using Common;
using UnityEngine;

namespace Ui.Control
{
    public class UIController : MonoBehaviour
    {
        [Header("Раскладки для разных ориентаций")]
        [SerializeField] private GameObject landscapeLayout;
        [SerializeField] private GameObject portraitLayout;

        [field: SerializeField] public JoystickUIController JoystickUIController { get; private set; }
        [field: SerializeField] public MobileButtonsUIController MobileButtonsUIController { get; private set; }

        private bool isLandscape;
        private int lastScreenWidth;
        /// <summary>
        /// These start at 0 and Start does not set them, so the first mobile Update always re-runs
        /// the orientation and layout step.
        /// </summary>
        private int lastScreenHeight;

        public void Start()
        {
            if (!DeviceUtils.IsMobile())
            {
                JoystickUIController?.Hide();
                MobileButtonsUIController?.Hide();
                if (landscapeLayout != null) landscapeLayout.SetActive(false);
                if (portraitLayout != null) portraitLayout.SetActive(false);
                return;
            }

            UpdateOrientation();
            UpdateLayout();
        }

        private void Update()
        {
            if (!DeviceUtils.IsMobile()) return;

            if (Screen.width != lastScreenWidth || Screen.height != lastScreenHeight)
            {
                lastScreenWidth = Screen.width;
                lastScreenHeight = Screen.height;
                UpdateOrientation();
                UpdateLayout();
            }
        }

        private void UpdateOrientation()
        {
            // A square screen counts as portrait.
            isLandscape = Screen.width > Screen.height;
        }

        private void UpdateLayout()
        {
            if (landscapeLayout != null)
                landscapeLayout.SetActive(isLandscape);

            if (portraitLayout != null)
                portraitLayout.SetActive(!isLandscape);

            // Only in this case are the controllers shown from here. Otherwise their visibility is
            // left to the active layout.
            if (landscapeLayout == null && portraitLayout == null)
            {
                JoystickUIController?.Show();
                MobileButtonsUIController?.Show();
            }
        }

        public bool IsLandscape()
        {
            return isLandscape;
        }
    }
}

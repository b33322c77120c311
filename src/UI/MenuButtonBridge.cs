/*
 * Makes a uGUI button toggle the GameMenuController menu, which is found by a scene search on each
 * click; with no controller in the scene the click does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Ui
{
    [RequireComponent(typeof(Button))]
    public class MenuButtonBridge : MonoBehaviour
    {
        private void Awake()
        {
            GetComponent<Button>().onClick.AddListener(OnClick);
        }

        private void OnClick()
        {
            var controller = Object.FindObjectOfType<GameMenuController>();
            if (controller != null)
                controller.ToggleMenu();
        }
    }
}

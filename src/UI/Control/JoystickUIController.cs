using UnityEngine;

namespace Ui.Control
{
    /// <summary>
    /// On-screen joystick of the mobile layouts; shown or hidden by toggling the whole GameObject.
    /// </summary>
    public class JoystickUIController : MonoBehaviour
    {
        public void Show() => gameObject.SetActive(true);
        public void Hide() => gameObject.SetActive(false);
    }
}

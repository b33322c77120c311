/*
 * Shows or hides the GameObject it sits on, on request.
 */
using UnityEngine;

namespace Ui.Control
{
    public class MobileButtonsUIController : MonoBehaviour
    {
        public void Show() => gameObject.SetActive(true);
        public void Hide() => gameObject.SetActive(false);
    }
}

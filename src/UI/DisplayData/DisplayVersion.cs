/*
 * Shows the application's version string in the assigned text when the object awakes.
 */
using Configs;
using TMPro;
using UnityEngine;

namespace Ui.DisplayData
{
    public class DisplayVersion : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text text;

        // Use this for initialization
        void Awake()
        {
            text.text = Application.version;
        }
    }
}

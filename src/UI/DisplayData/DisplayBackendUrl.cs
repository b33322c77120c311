/*
 * Writes the backend host from BackendConfig into the assigned text when the object awakes.
 */
using TMPro;
using UnityEngine;

namespace Ui.DisplayData
{
    using Configs;
    
    public class DisplayBackendUrl : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text text;

        // Use this for initialization
        void Awake()
        {
            text.text = BackendConfig.Host;
        }
    }
}

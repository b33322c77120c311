/*
 * Shows the current session's user id from the injected service in a text field on Awake, logging
 * an error and leaving the text as is if the service is not set yet.
 */
using Configs;
using Interfaces;
using Reflex.Attributes;
using TMPro;
using UnityEngine;

namespace Ui.DisplayData
{
    public class DisplayUser : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text text;

        [Inject] 
        private INakamaService nakamaService;
        
        // Use this for initialization
        void Awake()
        {
            if (nakamaService == null)
            {
                Debug.LogError("[NakamaServiceExample] Сервис не был инжектирован");
                return;
            }

            text.text = nakamaService.Session.UserId;
        }
    }
}

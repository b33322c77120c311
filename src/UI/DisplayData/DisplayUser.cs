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
            // When the field is null the text is left untouched.
            if (nakamaService == null)
            {
                Debug.LogError("[NakamaServiceExample] Сервис не был инжектирован");
                return;
            }
        }

        // The session exists only after sign-in, so the id is read once it does.
        void Update() => text.text = nakamaService?.Session?.UserId ?? text.text;
    }
}

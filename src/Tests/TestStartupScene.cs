using UnityEngine;
using UnityEngine.UI;
using TMPro; // Используем TextMeshPro

namespace Tests
{
    /// <summary>
    /// Manual test scene: echoes the typed text into a label on button press.
    /// </summary>
    public class TestStartupScene : MonoBehaviour
    {
        // Поля для UI элементов, которые мы перетащим в инспекторе
        [SerializeField] private TMP_InputField inputField; // Поле ввода (TextMeshPro)
        [SerializeField] private Button submitButton;      // Кнопка отправки
        [SerializeField] private TMP_Text displayText;      // Текстовое поле для вывода (TextMeshPro)

        /// <summary>
        /// If any reference is unassigned, the click handler is never added, so the button does
        /// nothing rather than throwing later.
        /// </summary>
        void Start()
        {
            // Проверка, чтобы убедиться, что все компоненты присвоены в инспекторе
            if (inputField == null || submitButton == null || displayText == null)
            {
                Debug.LogError("Один или несколько компонентов не привязаны в инспекторе!");
                return;
            }

            // Подключаем обработчик нажатия кнопки
            submitButton.onClick.AddListener(OnSubmitButtonClicked);
        }

        // Метод, который будет вызван при нажатии кнопки
        void OnSubmitButtonClicked()
        {
            // Получаем текст из поля ввода
            string enteredText = inputField.text;

            // Проверка: если поле ввода пустое, выводим сообщение по умолчанию
            if (string.IsNullOrEmpty(enteredText))
            {
                displayText.text = "Поле ввода пустое!";
            }
            else
            {
                displayText.text = enteredText; // Отображаем введенный текст
            }
        }
    }
}

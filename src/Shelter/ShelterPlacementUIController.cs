/*
 * Drives the shelter's placement panel: when shown, it rebuilds one button per catalog item whose
 * objectType is in a configured category list, and a click hands that item's catalogId and prefab
 * to ShelterObjectPlacement to start a preview. While a placement runs, Q/E and the rotate buttons
 * turn the preview in 45-degree steps, and Escape or the cancel button cancel it. The placement
 * component reports back through its OnObjectPlaced and OnPlacementCancelled events, whose
 * handlers clear the local flag and selected id and reset the mode label. The isPlacementActive
 * flag gates the hotkeys and is what ShelterSceneController reads through IsPlacementActive.
 */
using Common.Logging;
using Data;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Logger = Common.Logging.Logger;

namespace Shelter
{
    /// <summary>
    /// Контроллер UI для размещения объектов в убежище
    /// </summary>
    public class ShelterPlacementUIController : MonoBehaviour
    {
        [Header("References")]
        [SerializeField, FormerlySerializedAs("farmCatalog")]
        private ShelterCatalog shelterCatalog;
        
        [SerializeField, FormerlySerializedAs("farmObjectPlacement")]
        private ShelterObjectPlacement shelterObjectPlacement;
        
        [SerializeField]
        private GameObject placementUI;
        
        [Header("UI Elements")]
        [SerializeField]
        private Transform objectsContainer;
        
        [SerializeField]
        private GameObject objectButtonPrefab;
        
        [SerializeField]
        private Button cancelButton;
        
        [SerializeField]
        private Button rotateLeftButton;
        
        [SerializeField]
        private Button rotateRightButton;
        
        [SerializeField]
        private Text currentModeText;
        
        [Header("Categories")]
        [SerializeField]
        private string[] availableCategories = { "building", "crop", "decoration" };
        
        /// <summary>
        /// Set only after StartPlacement has been called, and cleared by HideUI and by both
        /// placement events; Update reads hotkeys only while it is true.
        /// </summary>
        private bool isPlacementActive = false;
        private string selectedCatalogId;
        
        private void Start()
        {
            // The panel always starts hidden, whatever its active state in the scene.
            HideUI();
            
            // Назначаем обработчики событий кнопок
            if (cancelButton != null)
                cancelButton.onClick.AddListener(OnCancelClicked);
            
            if (rotateLeftButton != null)
                rotateLeftButton.onClick.AddListener(OnRotateLeftClicked);
            
            if (rotateRightButton != null)
                rotateRightButton.onClick.AddListener(OnRotateRightClicked);
            
            // Подписываемся на события размещения
            if (shelterObjectPlacement != null)
            {
                // Subscribed once here and removed in OnDestroy, so the placement component's
                // events stop reaching this object once it is destroyed.
                shelterObjectPlacement.OnObjectPlaced += OnObjectPlaced;
                shelterObjectPlacement.OnPlacementCancelled += OnPlacementCancelled;
            }
            
            Logger.Debug("ShelterPlacementUIController инициализирован", "ShelterPlacementUI");
        }
        
        private void OnDestroy()
        {
            if (shelterObjectPlacement != null)
            {
                shelterObjectPlacement.OnObjectPlaced -= OnObjectPlaced;
                shelterObjectPlacement.OnPlacementCancelled -= OnPlacementCancelled;
            }
        }
        
        private void Update()
        {
            // Hotkeys are checked in an else-if chain, so at most one of Q, E and Escape acts per
            // frame, with Q taking priority.
            if (isPlacementActive)
            {
                // Горячие клавиши для управления размещением
                if (Input.GetKeyDown(KeyCode.Q))
                {
                    // Each step is 45 degrees, so eight presses in one direction make a full turn.
                    RotatePlacement(-45f);
                }
                else if (Input.GetKeyDown(KeyCode.E))
                {
                    RotatePlacement(45f);
                }
                else if (Input.GetKeyDown(KeyCode.Escape))
                {
                    // This only asks the placement component to cancel; the local flag is cleared
                    // when it raises OnPlacementCancelled.
                    CancelPlacement();
                }
            }
        }
        
        #region UI Management
        
        /// <summary>
        /// Показывает UI размещения объектов
        /// </summary>
        public void ShowPlacementUI()
        {
            // With no panel assigned nothing is shown and the button list is not rebuilt.
            if (placementUI != null)
            {
                placementUI.SetActive(true);
                PopulateAvailableObjects();
            }
            
            Logger.Debug("UI размещения объектов показан", "ShelterPlacementUI");
        }
        
        /// <summary>
        /// Скрывает UI размещения объектов
        /// </summary>
        public void HideUI()
        {
            if (placementUI != null)
            {
                placementUI.SetActive(false);
            }
            
            // Clearing the flag stops the hotkeys in Update; the placement component itself is not
            // called here.
            isPlacementActive = false;
        }
        
        /// <summary>
        /// Заполняет список доступных объектов
        /// </summary>
        private void PopulateAvailableObjects()
        {
            // Both references are needed: the container receives the buttons and the catalog
            // supplies the items.
            if (objectsContainer == null || shelterCatalog == null)
            {
                Logger.Warning("Не удалось заполнить список объектов: отсутствуют ссылки", "ShelterPlacementUI");
                return;
            }
            
            // Очищаем существующие кнопки
            foreach (Transform child in objectsContainer)
            {
                // Unity destroys these objects at the end of the frame, so the old buttons are
                // removed before the next frame is drawn.
                Destroy(child.gameObject);
            }
            
            // Получаем все доступные объекты
            var allItems = shelterCatalog.GetAllItems();
            
            foreach (var item in allItems)
            {
                // Проверяем, подходит ли объект под доступные категории
                if (!IsCategoryAvailable(item.objectType))
                    continue;
                
                // One button per matching item; with an empty category list no buttons are
                // created.
                CreateObjectButton(item);
            }
            
            Logger.Debug($"Создано {allItems.Count} кнопок объектов", "ShelterPlacementUI");
        }
        
        /// <summary>
        /// Создает кнопку для объекта
        /// </summary>
        private void CreateObjectButton(ShelterCatalogItem item)
        {
            // Without a prefab no button is created, and no error is logged.
            if (objectButtonPrefab == null)
                return;
            
            GameObject buttonObj = Instantiate(objectButtonPrefab, objectsContainer);
            Button button = buttonObj.GetComponent<Button>();
            
            if (button != null)
            {
                // Назначаем обработчик нажатия
                button.onClick.AddListener(() => OnObjectButtonClicked(item));
            }
            
            // Пытаемся установить текст, если есть компонент Text
            Text buttonText = buttonObj.GetComponentInChildren<Text>();
            if (buttonText != null)
            {
                // The "$" before the brace is a literal character, so an item named Barn costing
                // 50 reads "Barn ($50)".
                buttonText.text = $"{item.name} (${item.cost})";
            }
            
            // Устанавливаем иконку, если есть
            Image buttonImage = buttonObj.GetComponent<Image>();
            // The prefab's existing sprite is kept when the item has no icon.
            if (buttonImage != null && item.icon != null)
            {
                buttonImage.sprite = item.icon;
            }
        }
        
        /// <summary>
        /// Проверяет, доступна ли категория объекта
        /// </summary>
        private bool IsCategoryAvailable(string category)
        {
            // Linear scan; returns true on the first match and false when nothing matches or the
            // array is empty.
            foreach (string availableCategory in availableCategories)
            {
                if (availableCategory == category)
                    return true;
            }
            return false;
        }
        
        #endregion
        
        #region Event Handlers
        
        /// <summary>
        /// Обработчик нажатия на кнопку объекта
        /// </summary>
        private void OnObjectButtonClicked(ShelterCatalogItem item)
        {
            Logger.Debug($"Выбран объект: {item.name}", "ShelterPlacementUI");
            
            // Kept from the click until the placed or cancelled event clears it.
            selectedCatalogId = item.catalogId;
            
            if (shelterObjectPlacement != null)
            {
                // Only when this call is made does the controller enter placement mode; with no
                // placement component the click just logs an error.
                shelterObjectPlacement.StartPlacement(item.catalogId, item.prefab);
                isPlacementActive = true;
                
                UpdateModeText($"Размещение: {item.name}");
            }
            else
            {
                Logger.Error("ShelterObjectPlacement не назначен!", "ShelterPlacementUI");
            }
        }
        
        /// <summary>
        /// Обработчик размещения объекта
        /// </summary>
        private void OnObjectPlaced(ShelterObjectData shelterData)
        {
            Logger.Info($"Объект размещен: {shelterData.CatalogId}", "ShelterPlacementUI");

            // Returning to the idle state lets the user pick another item from the still-open
            // panel.
            isPlacementActive = false;
            selectedCatalogId = null;

            UpdateModeText("Готов к размещению");
        }
        
        /// <summary>
        /// Обработчик отмены размещения
        /// </summary>
        private void OnPlacementCancelled()
        {
            Logger.Debug("Размещение отменено", "ShelterPlacementUI");
            
            // Same reset as after a successful placement, so both ways of ending a placement leave
            // the controller in the same state.
            isPlacementActive = false;
            selectedCatalogId = null;
            
            UpdateModeText("Готов к размещению");
        }
        
        #endregion
        
        #region UI Actions
        
        /// <summary>
        /// Поворачивает превью
        /// </summary>
        private void RotatePlacement(float angle)
        {
            // Shared by the Q/E hotkeys and the rotate buttons, so both paths use the same step
            // size.
            if (shelterObjectPlacement != null)
            {
                shelterObjectPlacement.RotatePreview(angle);
            }
        }
        
        /// <summary>
        /// Отменяет размещение
        /// </summary>
        private void CancelPlacement()
        {
            // Shared by the Escape hotkey and the cancel button.
            if (shelterObjectPlacement != null)
            {
                shelterObjectPlacement.CancelPlacement();
            }
        }
        
        /// <summary>
        /// Обработчик нажатия кнопки отмены
        /// </summary>
        private void OnCancelClicked()
        {
            CancelPlacement();
        }
        
        /// <summary>
        /// Обработчик нажатия кнопки поворота влево
        /// </summary>
        private void OnRotateLeftClicked()
        {
            RotatePlacement(-45f);
        }
        
        /// <summary>
        /// Обработчик нажатия кнопки поворота вправо
        /// </summary>
        private void OnRotateRightClicked()
        {
            RotatePlacement(45f);
        }
        
        #endregion
        
        #region UI Helpers
        
        /// <summary>
        /// Обновляет текст режима
        /// </summary>
        private void UpdateModeText(string text)
        {
            if (currentModeText != null)
            {
                // The label is optional; with none assigned, mode changes are not shown.
                currentModeText.text = text;
            }
        }
        
        /// <summary>
        /// Проверяет, активен ли режим размещения
        /// </summary>
        public bool IsPlacementActive()
        {
            // Reports the placement mode, not whether the panel is visible; IsUIShown covers the
            // panel.
            return isPlacementActive;
        }

        /// <summary>
        /// Whether the placement panel is open.
        /// </summary>
        public bool IsUIShown() => placementUI != null && placementUI.activeSelf;
        
        #endregion
    }
}

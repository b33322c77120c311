/*
 * Wires up the shelter scene's systems at startup and gives a hotkey and debug surface on top of
 * them. Start fills any inspector field left empty by searching the scene, or from
 * RaidZoneManager.Instance for the raid manager, logs a warning for the missing ones, and then
 * marks itself initialized. Only after that does Update let the toggle key show or hide the
 * placement panel through ShelterPlacementUIController. When debug info is on, a status text built
 * from every system's state is logged every 300 frames and drawn in an on-screen panel with
 * buttons for the raid-zone list and the save action.
 */
using Common.Logging;
using Data;
using SceneBootLoaders;
using UnityEngine;
using UnityEngine.Serialization;
using Logger = Common.Logging.Logger;

namespace Shelter
{
    /// <summary>
    /// Контроллер сцены убежища
    /// </summary>
    public class ShelterSceneController : MonoBehaviour
    {
        [Header("Core Systems")]
        [SerializeField]
        private ShelterBootLoader shelterBootLoader;
        
        [SerializeField, FormerlySerializedAs("farmCatalog")]
        private ShelterCatalog shelterCatalog;
        
        [SerializeField, FormerlySerializedAs("farmObjectPlacement")]
        private ShelterObjectPlacement shelterObjectPlacement;
        
        [SerializeField]
        private ShelterPlacementUIController placementUIController;
        
        [Header("Raid Systems")]
        [SerializeField]
        private RaidZoneManager raidZoneManager;
        
        [Header("UI Controls")]
        [SerializeField]
        private KeyCode togglePlacementUI = KeyCode.B;
        
        [SerializeField]
        private KeyCode toggleInventoryUI = KeyCode.Tab;

        [Header("Debug")]
        [SerializeField]
        private bool showDebugInfo = false;
        
        /// <summary>
        /// Set at the end of InitializeShelterSystems even when systems were not found; gates
        /// HandleInput and GetShelterStatus.
        /// </summary>
        private bool isInitialized = false;
        
        private void Start()
        {
            InitializeShelterSystems();
            
            Logger.Info("ShelterSceneController инициализирован", "ShelterSceneController");
        }
        
        private void Update()
        {
            HandleInput();
            
            if (showDebugInfo)
            {
                UpdateDebugInfo();
            }
        }
        
        #region System Initialization
        
        /// <summary>
        /// Инициализирует все системы убежища
        /// </summary>
        private void InitializeShelterSystems()
        {
            // Находим компоненты если они не назначены
            if (shelterBootLoader == null)
            {
                // FindObjectOfType searches the loaded scene for an active instance and returns
                // null when there is none.
                shelterBootLoader = FindObjectOfType<ShelterBootLoader>();
            }
            
            if (shelterCatalog == null)
            {
                shelterCatalog = FindObjectOfType<ShelterCatalog>();
            }
            
            if (shelterObjectPlacement == null)
            {
                shelterObjectPlacement = FindObjectOfType<ShelterObjectPlacement>();
            }
            
            if (placementUIController == null)
            {
                placementUIController = FindObjectOfType<ShelterPlacementUIController>();
            }
            
            if (raidZoneManager == null)
            {
                // Taken from the manager's static Instance instead of a scene search.
                raidZoneManager = RaidZoneManager.Instance;
            }
            
            // Проверяем наличие всех систем
            if (shelterBootLoader == null)
            {
                Logger.Warning("ShelterBootLoader не найден", "ShelterSceneController");
            }
            
            if (shelterCatalog == null)
            {
                Logger.Warning("ShelterCatalog не найден", "ShelterSceneController");
            }
            
            if (shelterObjectPlacement == null)
            {
                Logger.Warning("ShelterObjectPlacement не найден", "ShelterSceneController");
            }
            
            if (raidZoneManager == null)
            {
                Logger.Warning("RaidZoneManager не найден", "ShelterSceneController");
            }
            
            // Missing systems do not block initialization; each method that uses one checks it for
            // null itself.
            isInitialized = true;
            
            Logger.Debug("Все системы убежища инициализированы", "ShelterSceneController");
        }
        
        #endregion
        
        #region Input Handling
        
        /// <summary>
        /// Обрабатывает горячие клавиши
        /// </summary>
        private void HandleInput()
        {
            // Keeps the hotkey inert if Update runs before Start has initialized the systems.
            if (!isInitialized)
                return;
            
            // Открытие UI размещения объектов
            if (Input.GetKeyDown(togglePlacementUI))
            {
                TogglePlacementUI();
            }
        }
        
        /// <summary>
        /// Переключает UI размещения объектов
        /// </summary>
        public void TogglePlacementUI()
        {
            if (placementUIController == null)
                return;
            
            // An open panel closes whether or not something is being placed.
            if (placementUIController.IsPlacementActive() || placementUIController.IsUIShown())
            {
                placementUIController.HideUI();
                Logger.Debug("UI размещения скрыт", "ShelterSceneController");
            }
            else
            {
                placementUIController.ShowPlacementUI();
                Logger.Debug("UI размещения показан", "ShelterSceneController");
            }
        }
        
        #endregion
        
        #region Debug Information
        
        /// <summary>
        /// Получает статус убежища
        /// </summary>
        public string GetShelterStatus()
        {
            // Before initialization the references may still be unresolved, so a fixed message is
            // returned instead.
            if (!isInitialized)
                return "Убежище не инициализировано";
            
            // Built as one multi-line string, one line per system in a fixed order, each reading
            // either a state or "not found".
            string status = "=== Статус убежища ===\n";
            
            // Информация о ShelterBootLoader
            if (shelterBootLoader != null)
            {
                status += "ShelterBootLoader: Активен\n";
            }
            else
            {
                status += "ShelterBootLoader: Не найден\n";
            }
            
            // Информация о каталоге
            if (shelterCatalog != null)
            {
                status += $"ShelterCatalog: {shelterCatalog.GetAllItems().Count} объектов\n";
            }
            else
            {
                status += "ShelterCatalog: Не найден\n";
            }
            
            // Информация о размещении
            if (shelterObjectPlacement != null)
            {
                // Reads the placement component's own IsPlacing flag, which can differ from the UI
                // controller's flag checked further down.
                status += $"ShelterObjectPlacement: {(shelterObjectPlacement.IsPlacing ? "Размещение" : "Ожидание")}\n";
            }
            else
            {
                status += "ShelterObjectPlacement: Не найден\n";
            }
            
            // Информация о рейдах
            if (raidZoneManager != null)
            {
                var raidZones = raidZoneManager.GetAvailableRaidZones();
                status += $"RaidZoneManager: {raidZones.Count} доступных зон\n";
            }
            else
            {
                status += "RaidZoneManager: Не найден\n";
            }
            
            // Информация о UI
            if (placementUIController != null)
            {
                // Shows "active" only while the UI controller is in placement mode, so an open
                // panel with nothing selected is listed as hidden.
                status += $"PlacementUI: {(placementUIController.IsPlacementActive() ? "Активен" : "Скрыт")}\n";
            }
            else
            {
                status += "PlacementUI: Не найден\n";
            }
            
            return status;
        }
        
        /// <summary>
        /// Показывает информацию о доступных зонах рейдов
        /// </summary>
        public void ShowAvailableRaidZones()
        {
            if (raidZoneManager == null)
            {
                Logger.Warning("RaidZoneManager не найден", "ShelterSceneController");
                return;
            }
            
            var raidZones = raidZoneManager.GetAvailableRaidZones();
            
            Logger.Info($"Доступно зон рейдов: {raidZones.Count}", "ShelterSceneController");

            foreach (var zone in raidZones)
            {
                // One log line per zone with its name, difficulty and location slug.
                Logger.Info($"- {zone.RaidName} ({zone.Difficulty}): {zone.LocationSlug}", "ShelterSceneController");
            }
        }
        
        /// <summary>
        /// Обновляет отладочную информацию
        /// </summary>
        private void UpdateDebugInfo()
        {
            // Throttles the log to every 300th frame, about every five seconds at 60 frames per
            // second, since the full status string is rebuilt on each call.
            if (Time.frameCount % 300 == 0)
            {
                Logger.Debug(GetShelterStatus(), "ShelterSceneController"); 
            }
        }

        #endregion
        
        #region Game State Events

        /// <summary>
        /// Вызывается при возвращении игрока в убежище с рейда
        /// </summary>
        public void OnPlayerReturnedFromRaid()
        {
            Logger.Info("Игрок вернулся с рейда", "ShelterSceneController");
            
            // Скрываем все UI элементы
            if (placementUIController != null)
            {
                // The panel is closed first so the player does not return into an open placement
                // menu.
                placementUIController.HideUI();
            }
            
            // Инициализируем системы, если это еще не сделано
            if (!isInitialized)
            {
                InitializeShelterSystems();
            }
        }
        
        /// <summary>
        /// Принудительно сохраняет состояние убежища
        /// </summary>
        public void ForceSaveShelter()
        {
            // Only the presence of the boot loader is checked here, and the outcome is a log
            // message either way.
            if (shelterBootLoader != null)
            {
                Logger.Info("Принудительное сохранение убежища...", "ShelterSceneController");
            }
            else
            {
                Logger.Warning("Невозможно сохранить убежище: ShelterBootLoader не найден", "ShelterSceneController");
            }
        }
        
        #endregion
        
        #region Debug GUI
        
        private void OnGUI()
        {
            if (showDebugInfo)
            {
                // A fixed 300 by 400 pixel area in the screen's top-left corner; every Begin call
                // must be matched by its End call below, or GUILayout throws.
                GUILayout.BeginArea(new Rect(10, 10, 300, 400));
                GUILayout.BeginVertical();
                
                GUILayout.Label("=== Shelter Debug ===");
                // OnGUI can run several times per frame, so the status string is rebuilt on each
                // call while debug info is on.
                GUILayout.Label(GetShelterStatus());
                
                // GUILayout.Button returns true only during the click event, so each click runs
                // its action once.
                if (GUILayout.Button("Show Raid Zones"))
                {
                    ShowAvailableRaidZones();
                }
                
                if (GUILayout.Button("Force Save Shelter"))
                {
                    ForceSaveShelter();
                }
                
                GUILayout.EndVertical();
                GUILayout.EndArea();
            }
        }
        
        #endregion
    }
}

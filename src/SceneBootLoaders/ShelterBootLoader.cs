/*
 * Boots the shelter scene. Start loads the shelter map behind a loading screen, spawns and
 * configures the local player, finds and hides the UI modals, subscribes to placement and
 * matchmaking events, and then restores saved objects and position from player progress. Placed
 * objects are instantiated under a container and tracked in a list, which SaveShelterStateAsync
 * turns back into progress data on placement, pause, quit and raid entry. EnterRaid runs the raid
 * flow in order: save without position, join the metaserver queue, poll until ready, accept, join
 * the Nakama match, record the session in RaidSessionContext and load the Raid scene. The
 * isProcessingRaid flag blocks overlapping raid attempts.
 */
using UnityEngine;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Reflex.Attributes;
using Events;
using Interfaces;
using Shelter;

using Logger = Common.Logging.Logger;

namespace SceneBootLoaders
{
  public class ShelterBootLoader: MonoBehaviour
  {
    private const string TAG = "ShelterBootLoader";
    /// <summary>
    /// Map slug used when the raid session context does not describe a shelter location or carries
    /// no slug.
    /// </summary>
    private const string DefaultShelterSlug = "shelter";

    [Inject] private IConfigService configService;
    [Inject] private IThemeService themeService;
    [Inject] private IPlayerProgressService playerProgressService;
    [Inject] private IMatchmakingService matchmakingService;
    [Inject] private IMetaserverService metaserverService;
    [Inject] private IMapLoaderService mapLoaderService;
    [Inject] private IMapReadyGate mapReadyGate;
    [Inject] private IRaidLauncher raidLauncher;
    [Inject] private IEventBus eventBus;
    /// <summary>
    /// Used only in SpawnPlayer to inject the player that is instantiated at runtime.
    /// </summary>
    [Inject] private Reflex.Core.Container container;
    [Inject] private IMapStreamingHandler streamingHandler;

    [SerializeField] private GameObject playerPrefab;
    /// <summary>
    /// Can be replaced during map loading by a spawn marker found on the map; when it is null, the
    /// player spawns at the origin.
    /// </summary>
    [SerializeField] private Transform spawnPoint;

    /// <summary>
    /// FormerlySerializedAs lets Unity read values already saved in scenes and prefabs under the
    /// old field names into these fields.
    /// </summary>
    [Header("Shelter Systems")]
    [UnityEngine.Serialization.FormerlySerializedAs("farmObjectPlacement")]
    [SerializeField] private Shelter.ShelterObjectPlacement shelterObjectPlacement;
    [UnityEngine.Serialization.FormerlySerializedAs("farmCatalog")]
    [SerializeField] private Shelter.ShelterCatalog shelterCatalog;
    [UnityEngine.Serialization.FormerlySerializedAs("farmObjectsContainer")]
    [SerializeField] private Transform shelterObjectsContainer;

    /// <summary>
    /// Destroyed in OnDestroy; saves are skipped while it is null.
    /// </summary>
    private GameObject playerInstance;
    private GameObject loadedMapObject;
    /// <summary>
    /// Holds the ShelterObject components this loader created; readers check each entry for null
    /// because Unity reports destroyed objects as null.
    /// </summary>
    private readonly System.Collections.Generic.List<ShelterObject> instantiatedShelterObjects = new System.Collections.Generic.List<ShelterObject>();
    /// <summary>
    /// Set once the saved state is restored; until then the list above is not the saved one, and
    /// a save would write it over the stored objects.
    /// </summary>
    private bool isStateLoaded;

    /// <summary>
    /// Found in FindUIControllers; each stays null if the scene has no such controller, and the
    /// methods that use them then do nothing.
    /// </summary>
    private Ui.Inventory.InventoryScreenController inventoryController;
    private Ui.Raid.RaidModalController raidModalController;
    private Ui.Quest.QuestModalController questModalController;

    /// <summary>
    /// Сбрасываем MapReadyGate при каждом входе в сцену убежища — иначе удерживающий экран застрянет
    /// за флагом, который остался `true` от прошлой сессии. Флаг снова ставится после загрузки карты.
    /// </summary>
    private void Awake()
    {
      mapReadyGate?.Reset();
    }

    /// <summary>
    /// async void: Unity starts it but does not await it, so Update, pause and quit callbacks can
    /// run while the map and saved state are still loading.
    /// </summary>
    private async void Start()
    {
      Logger.Info("Инициализация убежища...", TAG);

      // The map is awaited first because loading it can replace spawnPoint with a marker from the
      // map, which SpawnPlayer then reads.
      await LoadShelterMapAsync();

      // Must come before the state load, which moves playerInstance to the saved position and
      // skips that step while it is null.
      SpawnPlayer();

      FindUIControllers();

      if (shelterObjectPlacement != null)
      {
        shelterObjectPlacement.OnObjectPlaced += OnShelterObjectPlaced;
      }

      if (matchmakingService != null)
      {
        // Matchmaking errors and match-left events clear isProcessingRaid so that EnterRaid can
        // start a new attempt.
        matchmakingService.OnStateChanged += OnMatchmakingStateChanged;
        matchmakingService.OnMatchLeft += OnMatchLeft;
      }

      // Handlers are attached before the state loads; a save asked for before the state has loaded
      // is skipped, so it cannot overwrite the stored objects.
      await LoadShelterStateAsync();

      Logger.Info("Убежище готово", TAG);
    }

    private void SpawnPlayer()
    {
      if (playerPrefab == null)
      {
        Logger.Error("Player prefab не назначен", TAG);
        return;
      }

      // spawnPoint is either the inspector value or the map marker chosen in LoadShelterMapAsync.
      Vector3 spawnPosition = spawnPoint != null ? spawnPoint.position : Vector3.zero;
      playerInstance = Instantiate(playerPrefab, spawnPosition, Quaternion.identity);
      playerInstance.name = "LocalPlayer";

      // Assigning a tag that is not defined throws UnityException; catching it lets spawning
      // continue without the tag.
      try
      {
        playerInstance.tag = "Player";
      }
      catch (UnityEngine.UnityException)
      {
        Logger.Warning("Tag 'Player' не определён в проекте — RaidEntryZone не сработает", TAG);
      }

      if (container != null)
      {
        // Fills the [Inject] fields of the new player's components from the container.
        Reflex.Injectors.GameObjectInjector.InjectObject(playerInstance, container);
      }
      else
      {
        Logger.Warning("Reflex Container не инжектирован — зависимости игрока не настроятся", TAG);
      }

      // Local-режим: управляет PlayerController, RemotePlayerController отключён.
      var local = playerInstance.GetComponent<Characters.Player.PlayerController>();
      var remote = playerInstance.GetComponent<Characters.Player.RemotePlayerController>();
      if (local != null)
      {
        local.enabled = true;
      }
      if (remote != null)
      {
        remote.enabled = false;
      }

      // NameToLayer returns -1 for an undefined layer, in which case the prefab's layer is kept.
      int localPlayerLayer = LayerMask.NameToLayer("LocalPlayer");
      if (localPlayerLayer >= 0)
      {
        playerInstance.layer = localPlayerLayer;
      }

      // Local mode: Rigidbody2D ставим Dynamic — платформеру нужны velocity/physics.
      var rb = playerInstance.GetComponent<Rigidbody2D>();
      if (rb != null)
      {
        rb.bodyType = RigidbodyType2D.Dynamic;
      }

      eventBus?.Publish(new PlayerSpawnedEvent
      {
        PlayerId = "local_player",
        Position = spawnPosition,
        IsLocalPlayer = true,
        PlayerTransform = playerInstance.transform
      });

      Logger.Debug($"Игрок заспавнен в позиции {spawnPosition}", TAG);
    }

    /// <summary>
    /// Passing true to FindObjectOfType includes inactive objects, so modals that start disabled
    /// are still found; each one is then hidden until it is shown.
    /// </summary>
    private void FindUIControllers()
    {
      inventoryController = FindObjectOfType<Ui.Inventory.InventoryScreenController>(true);
      raidModalController = FindObjectOfType<Ui.Raid.RaidModalController>(true);
      questModalController = FindObjectOfType<Ui.Quest.QuestModalController>(true);

      if (inventoryController != null)
      {
        inventoryController.gameObject.SetActive(false);
      }

      if (raidModalController != null)
      {
        raidModalController.gameObject.SetActive(false);
        // A slug picked in the raid modal goes to the raid launcher rather than EnterRaid, so that
        // route skips the queue, poll and accept steps here.
        raidModalController.OnRaidStarted += slug => raidLauncher?.LaunchRaidAsync(slug);
      }

      if (questModalController != null)
      {
        questModalController.gameObject.SetActive(false);
      }
    }

    private void Update()
    {
      // Keyboard.current is null when no keyboard is present. wasPressedThisFrame is true only in
      // the frame the key goes down, so holding Tab toggles the inventory once.
      if (UnityEngine.InputSystem.Keyboard.current != null)
      {
        if (UnityEngine.InputSystem.Keyboard.current.tabKey.wasPressedThisFrame)
        {
          if (inventoryController != null)
          {
            inventoryController.Toggle();
          }
        }
      }
    }

    public void ShowRaidModal()
    {
      if (raidModalController == null)
      {
        return;
      }

      // A fixed list of three maps; slug identifies each map, and the remaining fields are display
      // strings passed through as given.
      var maps = new System.Collections.Generic.List<Ui.Raid.RaidModalController.RaidMapInfo>
      {
        new Ui.Raid.RaidModalController.RaidMapInfo
        {
          slug = "birch_grove",
          name = "Берёзовая роща",
          difficulty = "easy",
          difficultyLabel = "Легко",
          players = "8/12",
          time = "15 мин",
          rewards = "Дерево, руда, травы"
        },
        new Ui.Raid.RaidModalController.RaidMapInfo
        {
          slug = "dark_forest",
          name = "Тёмный бор",
          difficulty = "medium",
          difficultyLabel = "Средне",
          players = "4/8",
          time = "20 мин",
          rewards = "Редкие ресурсы, ключи"
        },
        new Ui.Raid.RaidModalController.RaidMapInfo
        {
          slug = "abandoned_mine",
          name = "Заброшенная шахта",
          difficulty = "hard",
          difficultyLabel = "Сложно",
          players = "2/6",
          time = "25 мин",
          rewards = "Кристаллы, легендарки"
        }
      };

      // The modal is shown before its map list is set.
      raidModalController.Show();
      raidModalController.SetMaps(maps);
    }

    public void ShowQuestModal(Ui.Quest.QuestModalController.QuestInfo quest)
    {
      if (questModalController == null)
      {
        return;
      }

      questModalController.Show();
      questModalController.SetQuest(quest);
    }

    /// <summary>
    /// The returned task is discarded; SaveShelterStateAsync catches and logs its own errors, so
    /// nothing is thrown here.
    /// </summary>
    private void OnApplicationQuit()
    {
      SaveShelterStateAsync();
    }

    private void OnApplicationPause(bool pause)
    {
      // Only the move into pause saves; resuming does nothing.
      if (pause)
      {
        SaveShelterStateAsync();
      }
    }

    /// <summary>
    /// Detaches the handlers added in Start, because the singleton services outlive this scene and
    /// would otherwise keep calling into a destroyed loader.
    /// </summary>
    private void OnDestroy()
    {
      if (matchmakingService != null)
      {
        matchmakingService.OnStateChanged -= OnMatchmakingStateChanged;
        matchmakingService.OnMatchLeft -= OnMatchLeft;
      }

      if (shelterObjectPlacement != null)
      {
        shelterObjectPlacement.OnObjectPlaced -= OnShelterObjectPlaced;
      }

      if (playerInstance != null)
      {
        Destroy(playerInstance);
      }
    }

    private async Task LoadShelterMapAsync()
    {
      // The session slug is used only for a shelter location; otherwise the shelter map.
      string locationSlug = Services.RaidSessionContext.LocationType != Models.GameLocationType.Shelter || string.IsNullOrEmpty(Services.RaidSessionContext.LocationSlug)
        ? DefaultShelterSlug
        : Services.RaidSessionContext.LocationSlug;

      // The gate is marked ready even without a loader, so code waiting on it does not wait
      // forever.
      if (mapLoaderService == null)
      {
        Logger.Warning("MapLoaderService не инжектирован — карта убежища не загружена", TAG);
        mapReadyGate?.MarkReady();
        return;
      }

      // Shown before the try so that the finally can always hide it.
      var handle = await Ui.LoadingScreen.LoadingScreenHandle.ShowAsync("Убежище", "Загрузка карты", "Подготовка...");
      try
      {
        // The catalog is fetched only when the service does not have it yet; IsMapAvailable below
        // depends on it.
        if (!mapLoaderService.IsCatalogLoaded)
        {
          handle.Controller.SetStatus("Получение каталога...");
          await mapLoaderService.CheckForUpdatesAsync();
        }

        if (!mapLoaderService.IsMapAvailable(locationSlug))
        {
          // Каталог AB не содержит карту под этот слаг — сцена будет без тайлов.
          Logger.Warning($"Каталог не содержит карту '{locationSlug}' — сцена будет пустой", TAG);
          // Returning inside the try still runs the finally, which marks the gate ready and hides
          // the loading screen.
          return;
        }

        handle.Controller.SetStatus("Загрузка карты...");
        // Progress values from the loader are passed straight to the loading bar.
        GameObject mapObject = await mapLoaderService.LoadMapAsync(locationSlug, p => handle.Controller.SetProgress(p));
        if (mapObject == null)
        {
          Logger.Warning($"AB карты '{locationSlug}' не загрузилась", TAG);
          return;
        }

        loadedMapObject = mapObject;

        // Published before waiting for rendering, so subscribers get the map root right away.
        eventBus?.Publish(new MapLoadedEvent
        {
          MapRoot = mapObject,
          LocationSlug = locationSlug,
          LocationType = Models.GameLocationType.Shelter
        });

        // Ждём, пока тайлы карты начнут рендериться (не дольше 5 секунд).
        handle.Controller.SetStatus("Подготовка тайлов...");
        await Maps.MapReadinessChecker.WaitUntilRenderedAsync(mapObject, 5f);

        // Если на карте есть точка спавна — игрок появится в ней, иначе в исходной spawnPoint.
        Transform foundSpawn = Maps.MapObjectFinder.FindRandomSpawnPoint(mapObject);
        if (foundSpawn != null)
        {
          // This replacement is why SpawnPlayer runs only after this method.
          spawnPoint = foundSpawn;
          Logger.Info($"Spawn point из карты: {foundSpawn.name} @ {foundSpawn.position}", TAG);
        }

        handle.Controller.SetStatus("Готово");
        handle.Controller.SetProgress(1f);

        Logger.Info($"AB карта '{locationSlug}' загружена и помещена в сцену", TAG);
      }
      finally
      {
        // Runs on every path, whether the map loaded or not, so the gate that was reset in Awake
        // is always released.
        mapReadyGate?.MarkReady();
        await handle.HideAsync();
      }
    }

    /// <summary>
    /// On any exception isStateLoaded stays false, so later saves are skipped instead of replacing
    /// stored data with an incomplete list.
    /// </summary>
    private async Task LoadShelterStateAsync()
    {
      try
      {
        if (playerProgressService == null)
        {
          Logger.Warning("PlayerProgressService не доступен", TAG);
          return;
        }

        await playerProgressService.LoadProgressAsync();

        var progress = playerProgressService.PlayerProgress;

        Logger.Info($"Загрузка убежища: {progress.ShelterObjects.Count} объектов, уровень {progress.ShelterLevel}", TAG);

        // A zero position means none was saved; it is written when leaving for a raid, and then
        // the spawn point is kept. A saved position of exactly (0, 0) is treated the same way.
        if (progress.LastShelterPosition != Vector2.zero)
        {
          Vector3 restoredPosition = new Vector3(progress.LastShelterPosition.x, progress.LastShelterPosition.y, 0);
          if (playerInstance != null)
          {
            playerInstance.transform.position = restoredPosition;
            Logger.Debug($"Игрок восстановлен на позиции: {restoredPosition}", TAG);
          }
        }

        InstantiateShelterObjects(progress.ShelterObjects);
        // Set only after the objects are instantiated, so an exception above leaves saving
        // disabled for this session.
        isStateLoaded = true;
      }
      catch (System.Exception ex)
      {
        Logger.Error($"Ошибка загрузки убежища: {ex.Message}", TAG);
      }
    }

    /// <summary>
    /// Replaces every tracked object with the saved list; without a container it returns before
    /// destroying or creating anything.
    /// </summary>
    private void InstantiateShelterObjects(System.Collections.Generic.List<Data.ShelterObjectData> shelterObjects)
    {
      if (shelterObjectsContainer == null)
      {
        Logger.Warning("ShelterObjectsContainer не назначен", TAG);
        return;
      }

      // Existing instances are destroyed first so that a reload does not duplicate objects.
      foreach (var obj in instantiatedShelterObjects)
      {
        if (obj != null)
        {
          Destroy(obj.gameObject);
        }
      }
      instantiatedShelterObjects.Clear();

      foreach (var shelterData in shelterObjects)
      {
        // For example, three saved entries, one of them with an unknown CatalogId, leave two
        // tracked objects and one warning.
        if (InstantiateShelterObject(shelterData))
        {
          Logger.Debug($"Создан объект убежища: {shelterData.CatalogId}", TAG);
        }
        else
        {
          Logger.Warning($"Не найден префаб для: {shelterData.CatalogId}", TAG);
        }
      }

      Logger.Info($"Загружено {instantiatedShelterObjects.Count} объектов убежища", TAG);
    }

    /// <summary>
    /// Creates the catalog prefab of one saved object under the container and tracks it; false
    /// when the catalog has no prefab for it.
    /// </summary>
    private bool InstantiateShelterObject(Data.ShelterObjectData shelterData)
    {
      var catalogItem = shelterCatalog?.GetItem(shelterData.CatalogId);
      // ?. covers a missing catalog, an unknown id and an item without a prefab; all three return
      // false.
      if (catalogItem?.prefab == null)
      {
        return false;
      }

      // Parented to the container, then given the saved world position and a rotation about Z
      // only, since the scene is 2D.
      GameObject instance = Instantiate(catalogItem.prefab, shelterObjectsContainer);
      instance.transform.position = shelterData.Position;
      instance.transform.rotation = Quaternion.Euler(0f, 0f, shelterData.Rotation);

      var shelterObject = instance.GetComponent<Shelter.ShelterObject>();
      // A prefab without a ShelterObject component gets one added, so every tracked entry can
      // return its data when saving.
      if (shelterObject == null)
      {
        shelterObject = instance.AddComponent<Shelter.ShelterObject>();
      }

      shelterObject.Initialize(shelterData);
      instantiatedShelterObjects.Add(shelterObject);
      return true;
    }

    /// <summary>
    /// Writes the current objects and player position into the shared progress object and then
    /// persists it; without keepPosition the position is cleared, so the next start uses a spawn
    /// marker. Exceptions are logged, never thrown.
    /// </summary>
    private async Task SaveShelterStateAsync(bool keepPosition = true)
    {
      try
      {
        if (playerProgressService == null || playerInstance == null)
        {
          Logger.Warning("Невозможно сохранить убежище: нет сервиса или игрока", TAG);
          return;
        }
        if (!isStateLoaded)
        {
          Logger.Warning("Убежище ещё не загружено — сохранение пропущено", TAG);
          return;
        }

        // A fresh list is built from the live objects, so destroyed objects drop out of the save.
        var currentShelterObjects = new System.Collections.Generic.List<Data.ShelterObjectData>();
        foreach (var obj in instantiatedShelterObjects)
        {
          if (obj != null)
          {
            currentShelterObjects.Add(obj.GetData());
          }
        }

        var progress = playerProgressService.PlayerProgress;
        progress.ShelterObjects = currentShelterObjects;
        // For example, a player at (3.5, -2, 0) is stored as (3.5, -2). With keepPosition false,
        // zero is stored, which LoadShelterStateAsync reads as no saved position.
        progress.LastShelterPosition = keepPosition ? new Vector2(playerInstance.transform.position.x, playerInstance.transform.position.y) : Vector2.zero;

        bool success = await playerProgressService.SaveProgressAsync();
        if (success)
        {
          Logger.Info($"Убежище сохранено: {currentShelterObjects.Count} объектов", TAG);
        }
        else
        {
          Logger.Error("Не удалось сохранить убежище", TAG);
        }
      }
      catch (System.Exception ex)
      {
        Logger.Error($"Ошибка сохранения убежища: {ex.Message}", TAG);
      }
    }

    /// <summary>
    /// Checks only that the catalog item exists; the placement system then receives the id and the
    /// item's prefab.
    /// </summary>
    public void StartShelterObjectPlacement(string catalogId)
    {
      if (shelterObjectPlacement == null || shelterCatalog == null)
      {
        Logger.Warning("Система размещения убежища недоступна", TAG);
        return;
      }

      var catalogItem = shelterCatalog.GetItem(catalogId);
      if (catalogItem == null)
      {
        Logger.Error($"Объект не найден в каталоге: {catalogId}", TAG);
        return;
      }

      shelterObjectPlacement.StartPlacement(catalogId, catalogItem.prefab);
    }

    /// <summary>
    /// The placed object becomes a tracked entry and is saved at once; the save's task is discarded
    /// because it logs its own errors.
    /// </summary>
    private void OnShelterObjectPlaced(Data.ShelterObjectData shelterData)
    {
      Logger.Info($"Объект размещен в убежище: {shelterData.CatalogId}", TAG);
      if (shelterObjectsContainer != null)
      {
        InstantiateShelterObject(shelterData);
      }
      SaveShelterStateAsync();
    }

    /// <summary>
    /// When false, EnterRaid only opens the raid selection modal.
    /// </summary>
    [Header("Raid Integration")]
    [SerializeField] private bool useMatchmaking = true;

    /// <summary>
    /// Blocks a second EnterRaid while the first is still between awaits.
    /// </summary>
    private bool isProcessingRaid = false;

    /// <summary>
    /// Metaserver replies carry their payload under a data key; these wrappers match that shape so
    /// that JsonConvert can read them.
    /// </summary>
    [System.Serializable]
    private class StatusWrapper { public Models.MatchmakingStatus data; }

    [System.Serializable]
    private class AcceptWrapper { public Models.AcceptMatchResponse data; }

    /// <summary>
    /// async void, so callers cannot await it. Every failure path after the flag is set clears
    /// isProcessingRaid, while a successful scene load leaves it set as the scene is replaced.
    /// </summary>
    public async void EnterRaid(string locationSlug)
    {
      if (string.IsNullOrEmpty(locationSlug))
      {
        Logger.Error("EnterRaid: пустой locationSlug", TAG);
        return;
      }

      if (isProcessingRaid)
      {
        Logger.Warning("EnterRaid вызван повторно во время обработки, игнорируем", TAG);
        return;
      }

      // Пока доступно обновление клиента, вход в рейд блокируется.
      if (Services.AppUpdateService.Instance != null && Services.AppUpdateService.Instance.UpdateAvailable)
      {
        Logger.Info("Вход в рейд заблокирован: доступно обновление", TAG);
        Services.AppUpdateService.Instance.ShowUpdatePrompt();
        return;
      }

      isProcessingRaid = true;
      Logger.Info("Вход в рейд: " + locationSlug, TAG);

      // Falls back to the modal, whose choice goes to the raid launcher instead of continuing
      // here.
      if (!useMatchmaking || matchmakingService == null || metaserverService == null)
      {
        Logger.Warning("Матчмейкинг отключен или сервисы недоступны, показываем модалку выбора", TAG);
        ShowRaidModal();
        isProcessingRaid = false;
        return;
      }

      try
      {
        // Saves before leaving so shelter changes are not lost when the scene changes; the position
        // inside the raid zone is not kept, or the return would enter the zone again.
        await SaveShelterStateAsync(false);

        // Each step logs its own failure and returns false or null; the flow then stops and allows
        // a new attempt.
        if (!await JoinQueueAsync(locationSlug))
        {
          isProcessingRaid = false;
          return;
        }

        var status = await PollMatchmakingStatusAsync();
        if (status == null)
        {
          isProcessingRaid = false;
          return;
        }

        var acceptData = await AcceptMatchAsync();
        if (acceptData == null || string.IsNullOrEmpty(acceptData.nakama_match_id))
        {
          isProcessingRaid = false;
          return;
        }

        // В метаданные входа в матч передаём session_token и session_id, если сервер их вернул.
        var authMetadata = new System.Collections.Generic.Dictionary<string, string>();
        if (!string.IsNullOrEmpty(acceptData.session_token))
        {
          authMetadata["session_token"] = acceptData.session_token;
        }
        if (!string.IsNullOrEmpty(acceptData.session_id))
        {
          authMetadata["session_id"] = acceptData.session_id;
        }

        Logger.Info("Подключаемся к матчу: " + acceptData.nakama_match_id, TAG);
        bool joinedMatch = await matchmakingService.JoinMatchAsync(acceptData.nakama_match_id, authMetadata);
        if (!joinedMatch)
        {
          Logger.Error("Не удалось присоединиться к WebSocket матчу", TAG);
          isProcessingRaid = false;
          return;
        }

        if (inventoryController != null)
        {
          inventoryController.gameObject.SetActive(false);
        }

        // Recorded before the Raid scene loads so it can read the location and match id; while
        // LocationType stays Raid, LoadShelterMapAsync uses DefaultShelterSlug.
        Services.RaidSessionContext.LocationSlug = locationSlug;
        Services.RaidSessionContext.LocationType = Models.GameLocationType.Raid;
        Services.RaidSessionContext.NakamaMatchId = acceptData.nakama_match_id;

        await LoadRaidSceneAsync(locationSlug);
      }
      catch (System.Exception ex)
      {
        Logger.Error("Ошибка при входе в рейд: " + ex.Message, TAG);
        isProcessingRaid = false;
      }
    }

    private async Task<bool> JoinQueueAsync(string locationSlug)
    {
      var payload = new { location_slug = locationSlug };
      var response = await metaserverService.PostAsync("/matchmaking/queue", payload);
      if (!response.Success)
      {
        Logger.Error("Не удалось встать в очередь: " + response.Error, TAG);
        return false;
      }

      Logger.Debug("Встали в очередь матчмейкинга", TAG);
      return true;
    }

    private async Task<Models.MatchmakingStatus> PollMatchmakingStatusAsync()
    {
      // At 2 s between polls and at most 60 polls, the wait lasts about two minutes plus request
      // time; for example, the third queued poll logs 6 s.
      const int pollIntervalSec = 2;
      const int maxPolls = 60;

      for (int i = 0; i < maxPolls; i++)
      {
        await Utils.AsyncDelay.Seconds(pollIntervalSec);

        var response = await metaserverService.GetAsync("/matchmaking/status");
        if (!response.Success)
        {
          // A failed request or an empty payload uses up one poll without ending the wait.
          continue;
        }

        // A malformed body throws here, and EnterRaid's catch then ends the attempt and clears the
        // flag.
        var statusData = JsonConvert.DeserializeObject<StatusWrapper>(response.RawJson);
        var status = statusData?.data;
        if (status == null)
        {
          continue;
        }

        if (status.status == "ready")
        {
          Logger.Info("Матч найден", TAG);
          return status;
        }

        if (status.status == "not_queued")
        {
          Logger.Warning("Очередь была отменена", TAG);
          return null;
        }

        // Any other status value is ignored and polling continues.
        if (status.status == "queued")
        {
          Logger.Debug("В очереди... (" + ((i + 1) * pollIntervalSec) + "с)", TAG);
        }
      }

      Logger.Warning("Таймаут очереди матчмейкинга (2 мин)", TAG);
      // Cancels the queue on timeout; the cancel response is not checked.
      await metaserverService.PostAsync("/matchmaking/cancel", null);
      return null;
    }

    private async Task<Models.AcceptMatchResponse> AcceptMatchAsync()
    {
      var response = await metaserverService.PostAsync("/matchmaking/accept", null);
      if (!response.Success)
      {
        Logger.Error("accept провалился: " + response.Error, TAG);
        return null;
      }

      var acceptData = JsonConvert.DeserializeObject<AcceptWrapper>(response.RawJson);
      // A reply without a match id is treated as a failure because joining the match needs it.
      if (acceptData?.data == null || string.IsNullOrEmpty(acceptData.data.nakama_match_id))
      {
        Logger.Error("accept не вернул nakama_match_id", TAG);
        return null;
      }

      return acceptData.data;
    }

    private async Task LoadRaidSceneAsync(string locationSlug)
    {
      // Если карта есть в AB — грузим сцену Raid и AB-карту, иначе только встроенную сцену Raid.
      if (mapLoaderService != null && mapLoaderService.IsMapAvailable(locationSlug))
      {
        Logger.Info($"Грузим Raid + AssetBundle карту '{locationSlug}'", TAG);
        // SceneManager.LoadScene completes in the next frame, not during this call; the code
        // yields once before loading the map.
        UnityEngine.SceneManagement.SceneManager.LoadScene("Raid");

        await Task.Yield();
        GameObject mapObject = await mapLoaderService.LoadMapAsync(locationSlug, null);
        if (mapObject != null)
        {
          // Встроенный шаблон карты сцены Raid мешает AB-карте — деактивируем его.
          var raidStub = UnityEngine.GameObject.Find("Raid");
          if (raidStub != null)
          {
            raidStub.SetActive(false);
          }
          Logger.Info($"AB карта '{locationSlug}' загружена", TAG);
        }
        else
        {
          Logger.Warning($"AB '{locationSlug}' не загрузился, остаёмся на встроенной Raid", TAG);
        }
      }
      else
      {
        Logger.Debug($"AB не доступен для '{locationSlug}', грузим встроенную Raid", TAG);
        UnityEngine.SceneManagement.SceneManager.LoadScene("Raid");
      }
    }

    /// <summary>
    /// Only Error clears the flag; awaits already running in EnterRaid are not stopped by it.
    /// </summary>
    private void OnMatchmakingStateChanged(MatchmakingState state)
    {
      if (state == MatchmakingState.Error)
      {
        Logger.Warning("Матчмейкинг сообщил об ошибке — отменяем вход в рейд", TAG);
        isProcessingRaid = false;
      }
    }

    /// <summary>
    /// Clears the flag so that a new raid can be started from the shelter.
    /// </summary>
    private void OnMatchLeft(string matchId)
    {
      Logger.Info($"Матч покинут: {matchId} — возврат в убежище", TAG);
      isProcessingRaid = false;
    }
  }
}

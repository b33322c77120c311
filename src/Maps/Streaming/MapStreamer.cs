/*
 * Keeps a square of map chunks loaded around a target transform, asking an IChunkProvider to build
 * and destroy them. The target is set in the inspector, found by the Player tag at Start, or taken
 * from the local player's PlayerSpawnedEvent on the injected event bus. Each Update converts the
 * target's position to a chunk coordinate. Only when that coordinate changes does it unload chunks
 * outside the square and start async loads for missing ones. The loaded dictionary and the loading
 * set are shared between that pass and the async loads, so a chunk is not requested twice and late
 * results are checked.
 */
using System.Collections.Generic;
using Events;
using Reflex.Attributes;
using UnityEngine;

namespace Maps.Streaming
{
    /// <summary>
    /// Streaming-контроллер карты. Следит за цельным Transform'ом (обычно локальным
    /// игроком), вычисляет chunk-координату, подгружает/выгружает чанки через IChunkProvider.
    /// </summary>
    public class MapStreamer : MonoBehaviour
    {
        [Tooltip("Цель отслеживания — обычно Transform локального игрока.")]
        [SerializeField] private Transform target;

        [Tooltip("Сколько чанков загружать вокруг target по каждой оси. " +
                 "radius=2 → загружается (2*2+1)² = 25 чанков.")]
        [SerializeField] private int radius = 2;

        [Tooltip("Компонент, реализующий IChunkProvider (FakeChunkProvider, BundleChunkProvider, ...). " +
                 "Перетащить в инспекторе.")]
        [SerializeField] private MonoBehaviour providerComponent;

        [Tooltip("Если включено и инжектирован EventBus — автоматически привязаться " +
                 "к локальному игроку при PlayerSpawnedEvent")]
        [SerializeField] private bool autoBindToLocalPlayer = true;

        [Tooltip("Логировать каждую загрузку/выгрузку чанка")]
        [SerializeField] private bool verbose;

        [Inject] private IEventBus eventBus;

        /// <summary>Размер chunk-сетки (для отладки).</summary>
        public int ChunkSize => provider?.ChunkSize ?? 0;

        /// <summary>Сколько чанков сейчас загружено — для UI/debug.</summary>
        public int LoadedChunkCount => loaded.Count;

        /// <summary>Ручная настройка провайдера, радиуса и логирования.</summary>
        public void Configure(IChunkProvider chunkProvider, int loadRadius, bool verboseLogs)
        {
            // Replaces the provider found in Awake; a new radius takes effect at the next chunk
            // change, since Update skips passes while the center stays the same.
            provider = chunkProvider;
            radius = loadRadius;
            verbose = verboseLogs;
        }

        private IChunkProvider provider;
        private readonly Dictionary<Vector2Int, GameObject> loaded = new Dictionary<Vector2Int, GameObject>();
        /// <summary>
        /// Coordinates with a load in flight; checked so a chunk is not requested again before its
        /// load completes.
        /// </summary>
        private readonly HashSet<Vector2Int> loading = new HashSet<Vector2Int>();
        private bool subscribed;

        /// <summary>
        /// Starts at int.MinValue on both axes so the first Update with a target normally runs a
        /// load pass.
        /// </summary>
        private Vector2Int lastCenter = new Vector2Int(int.MinValue, int.MinValue);

        void Awake()
        {
            // Провайдер берётся из инспектора, иначе — с этого же GameObject.
            provider = providerComponent as IChunkProvider;
            if (provider == null)
                provider = GetComponent<IChunkProvider>();

            if (provider == null)
                Debug.LogError("[MapStreamer] IChunkProvider не найден ни в providerComponent, ни на GameObject");
        }

        void OnEnable()
        {
            // If eventBus is still null here, Start tries again, and the subscribed flag keeps the
            // two calls from subscribing twice.
            TrySubscribe();
        }

        void Start()
        {
            TrySubscribe();
            // Pre-spawned player: забираем сразу.
            TryFindExistingPlayer();
        }

        private void TryFindExistingPlayer()
        {
            if (target != null) return; // manual override — keep it
            if (!autoBindToLocalPlayer) return;
            var player = GameObject.FindGameObjectWithTag("Player");
            if (player != null)
            {
                target = player.transform;
                if (verbose) Debug.Log($"[MapStreamer] bound to pre-existing player '{player.name}'");
            }
        }

        void OnDisable()
        {
            if (subscribed && eventBus != null)
            {
                eventBus.Unsubscribe<PlayerSpawnedEvent>(OnPlayerSpawned);
                subscribed = false;
            }
        }

        private void TrySubscribe()
        {
            if (subscribed || eventBus == null) return;
            if (!autoBindToLocalPlayer) return;
            eventBus.Subscribe<PlayerSpawnedEvent>(OnPlayerSpawned);
            subscribed = true;
        }

        private void OnPlayerSpawned(PlayerSpawnedEvent evt)
        {
            // Remote players' spawns are ignored; a local spawn event replaces even a target set
            // in the inspector.
            if (!evt.IsLocalPlayer || evt.PlayerTransform == null) return;
            target = evt.PlayerTransform;
            if (verbose) Debug.Log($"[MapStreamer] bound to local player at {evt.Position}");
        }

        void Update()
        {
            if (provider == null || target == null)
                return;

            var center = WorldToChunk(target.position);
            // Chunk sets change only when the target crosses a chunk border.
            if (center == lastCenter)
                return;

            lastCenter = center;
            UpdateVisibleChunks(center);
        }

        private Vector2Int WorldToChunk(Vector3 worldPos)
        {
            // Floor division keeps negative positions right: with size 32, x = 40 gives chunk 1
            // and x = -1 gives -1, not 0 as truncation would.
            int size = provider.ChunkSize;
            return new Vector2Int(
                Mathf.FloorToInt(worldPos.x / size),
                Mathf.FloorToInt(worldPos.y / size));
        }

        private void UpdateVisibleChunks(Vector2Int center)
        {
            var wanted = new HashSet<Vector2Int>();
            for (int dx = -radius; dx <= radius; dx++)
                for (int dy = -radius; dy <= radius; dy++)
                    wanted.Add(new Vector2Int(center.x + dx, center.y + dy));

            // Выгрузить лишнее
            var toRemove = new List<Vector2Int>();
            // Keys are collected first because a Dictionary cannot be changed while it is being
            // enumerated.
            foreach (var kv in loaded)
            {
                if (!wanted.Contains(kv.Key))
                    toRemove.Add(kv.Key);
            }
            foreach (var coord in toRemove)
            {
                if (verbose) Debug.Log($"[MapStreamer] unload {coord}");
                provider.UnloadChunk(coord, loaded[coord]);
                loaded.Remove(coord);
            }

            // Подгрузить недостающее (параллельно)
            foreach (var coord in wanted)
            {
                // Chunks still loading are skipped here and left to LoadChunkFireAndForget to keep
                // or drop.
                if (loaded.ContainsKey(coord)) continue;
                if (loading.Contains(coord)) continue;

                LoadChunkFireAndForget(coord);
            }
        }

        /// <summary>
        /// Started without awaiting, so several chunks load in parallel and the caller never waits
        /// for a result.
        /// </summary>
        private async void LoadChunkFireAndForget(Vector2Int coord)
        {
            loading.Add(coord);
            try
            {
                if (verbose) Debug.Log($"[MapStreamer] load start {coord}");
                var go = await provider.LoadChunkAsync(coord);
                // A null chunk is neither stored nor unloaded; finally still clears the loading
                // mark.
                if (go == null) return;

                // Чанк мог выйти из радиуса, пока грузился — проверяем
                if (!ShouldKeepChunk(coord))
                {
                    if (verbose) Debug.Log($"[MapStreamer] load done {coord} → но уже не нужен, выгружаем");
                    provider.UnloadChunk(coord, go);
                    return;
                }

                // The chunk is parented under the streamer while keeping its world position.
                go.transform.SetParent(transform, worldPositionStays: true);
                loaded[coord] = go;
                if (verbose) Debug.Log($"[MapStreamer] load done {coord}");
            }
            finally
            {
                // Runs on every exit, including errors, so a failed coordinate can be requested
                // again on a later pass.
                loading.Remove(coord);
            }
        }

        private bool ShouldKeepChunk(Vector2Int coord)
        {
            // Checks the same square as UpdateVisibleChunks, but from the target's current
            // position; with no target every finished chunk is dropped.
            if (target == null) return false;
            var center = WorldToChunk(target.position);
            return Mathf.Abs(coord.x - center.x) <= radius
                && Mathf.Abs(coord.y - center.y) <= radius;
        }
    }
}

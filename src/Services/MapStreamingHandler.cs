/*
 * Keeps a single map streamer object alive for the most recently loaded map. The constructor
 * subscribes to MapLoadedEvent on the event bus. On each event, when streaming is enabled and the
 * map root exists, it destroys the previous streamer and builds a new GameObject in the map root's
 * scene. That object gets a chunk provider and a MapStreamer wired to it, receives dependencies
 * from that scene's container and is kept as current. Dispose unsubscribes and destroys the
 * current streamer.
 */
using System;
using Common.Logging;
using Events;
using Interfaces;
using Maps.Streaming;
using Reflex.Core;
using Reflex.Extensions;
using Reflex.Injectors;
using UnityEngine;
using UnityEngine.SceneManagement;
using Logger = Common.Logging.Logger;

namespace Services
{
    /// <summary>
    /// Стриминг карты из контент-бандла: на MapLoadedEvent создаёт в сцене карты
    /// MapStreamer с LoadedMapChunkProvider. Одновременно живёт только один стример.
    /// </summary>
    public class MapStreamingHandler : IMapStreamingHandler, IDisposable
    {
        private const string TAG = "MapStreaming";

        private readonly IEventBus eventBus;
        private GameObject currentStreamer;

        /// <summary>Verbose кадровая телеметрия стримера.</summary>
        public bool Verbose { get; set; }

        /// <summary>Размер чанка.</summary>
        public int ChunkSize { get; set; } = 32;
        /// <summary>Радиус подгрузки (чанков в каждую сторону).</summary>
        public int Radius { get; set; } = 2;
        /// <summary>Имя слоя коллизии карты.</summary>
        public string CollisionLayerName { get; set; } = "collision";
        /// <summary>Выключить → стример не создаётся.</summary>
        public bool Enabled { get; set; } = true;

        public MapStreamingHandler(IEventBus eventBus)
        {
            this.eventBus = eventBus;
            if (eventBus != null)
                eventBus.Subscribe<MapLoadedEvent>(OnMapLoaded);
            else
                Logger.Warning("eventBus = null, стриминг не подпишется на MapLoadedEvent", TAG);
        }

        public void Dispose()
        {
            if (eventBus != null)
                eventBus.Unsubscribe<MapLoadedEvent>(OnMapLoaded);
            DestroyCurrent();
        }

        private void OnMapLoaded(MapLoadedEvent evt)
        {
            // Chunk size, radius, layer name and Verbose are read at this point, so changing them
            // affects only the next loaded map.
            if (!Enabled || evt.MapRoot == null) return;

            DestroyCurrent();

            var go = new GameObject("MapStreamer (auto)");
            // Стример живёт в сцене карты и выгружается вместе с ней.
            SceneManager.MoveGameObjectToScene(go, evt.MapRoot.scene);

            // The provider is added and initialized first because the streamer is configured with
            // it.
            var provider = go.AddComponent<LoadedMapChunkProvider>();
            provider.Initialize(evt.MapRoot, ChunkSize, CollisionLayerName);

            var streamer = go.AddComponent<MapStreamer>();
            streamer.Configure(provider, Radius, Verbose);

            // Инжектируем зависимости из контейнера сцены карты.
            try
            {
                var container = evt.MapRoot.scene.GetSceneContainer();
                // Injection runs after both components are added. A failure is only logged, and
                // the streamer is still kept as current.
                GameObjectInjector.InjectObject(go, container);
            }
            catch (Exception e)
            {
                Logger.Warning($"Не удалось инжектировать MapStreamer: {e.Message}", TAG);
            }

            currentStreamer = go;

            Logger.Info($"Стример создан для карты '{evt.LocationSlug}' (тип={evt.LocationType})", TAG);
        }

        private void DestroyCurrent()
        {
            // Unity's null check also treats an object already destroyed elsewhere, such as by its
            // scene unloading, as null, so such a streamer is skipped.
            if (currentStreamer == null) return;
            UnityEngine.Object.Destroy(currentStreamer);
            currentStreamer = null;
        }
    }
}

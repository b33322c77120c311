/*
 * Drives the shelter scene and its content pipeline through TestGame. Most tests boot to the hub
 * against the in-process server, press start, and then inspect the active scene's Map_shelter
 * root, its tilemap layers, the local player, the Cinemachine camera and the captured log. The
 * other tests build AssetBundleManager, MapLoaderService, MapObjectFinder and MapStreamer
 * directly. Some of these use a DispatchProxy metaserver that answers with fixed JSON, to check
 * bundle reference counts, map lookup, spawn picking and chunk streaming. Every test that reads
 * the log first starts the game, which clears the log, so log-order checks only see that test's
 * run.
 */
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Characters.Player;
using Interfaces;
using Maps;
using Maps.Streaming;
using Models;
using Services;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using Xunit;

namespace Tests
{
    public class ShelterTests
    {
        /// <summary>
        /// Single throws unless exactly one root object is named Map_shelter, so a missing or
        /// duplicated map instance fails the calling test.
        /// </summary>
        private static GameObject Map() => SceneManager.GetActiveScene().GetRootGameObjects().Single(g => g.name == "Map_shelter");

        [Fact]
        public void StartLoadsTheShelterMapFromItsBundlesAndStreamsItInChunks()
        {
            // Back from a raid, the session still names the raid's map: the shelter loads its own.
            RaidSessionContext.LocationSlug = "dark_forest";
            RaidSessionContext.LocationType = "raid";
            TestGame.EnterShelter();
            // The session context is static and shared by every test, so it is cleared right after
            // entering to keep the raid values out of later tests.
            RaidSessionContext.Reset();
            var map = Map();
            // ToDictionary throws on a repeated key, so each tilemap under the map needs a
            // distinct object name for this lookup to work.
            var layers = map.GetComponentsInChildren<Tilemap>().ToDictionary(t => t.name);
            Assert.Equal(new Vector3Int(40, 30, 1), layers["ground"].cellBounds.size);
            Assert.NotNull(layers["collision"].GetTile(Vector3Int.zero));
            var log = TestGame.Log;
            // The dependency bundle must appear in the log as loaded before the map bundle that
            // depends on it.
            Assert.True(log.IndexOf("Bundle 'shared_tiles' loaded") < log.IndexOf("Bundle 'map_shelter' loaded"));
            Assert.Contains("Стример создан для карты 'shelter'", log);

            // The source layer only holds data; its chunk copies draw it, the collision layer is not copied.
            Assert.False(layers["ground"].GetComponent<TilemapRenderer>().enabled);
            var streamer = Object.FindFirstObjectByType<MapStreamer>();
            // WaitUntil runs frames until the streamer reports its chunk count, and gives up after
            // its default 15 seconds.
            Assert.True(TestGame.WaitUntil(() => streamer.LoadedChunkCount == 25));
            var chunk = streamer.transform.Cast<Transform>().Single(t => t.name == "Chunk_0_0");
            // Chunk children are named "Layer_" followed by the source layer's name.
            Assert.Equal(new[] { "Layer_ground" }, chunk.Cast<Transform>().Select(t => t.name));
            Assert.Equal(new BoundsInt(0, 0, 0, 32, 30, 1), chunk.GetComponentInChildren<Tilemap>().cellBounds);
        }

        [Fact]
        public void PlayerSpawnsAtAMapMarkerWithTheCameraFollowingIt()
        {
            var player = TestGame.EnterShelter();
            // The cast to Vector2 drops z, so the position comparison below ignores depth.
            var markers = MapObjectFinder.FindAllByPrefix(Map(), "spawn_player_").Select(t => (Vector2)t.position).ToList();
            Assert.Equal(4, markers.Count);
            // The player must stand exactly on one of the four marker positions.
            Assert.Contains((Vector2)player.transform.position, markers);
            Assert.True(player.CompareTag("Player"));
            // The locally driven player has PlayerController enabled and RemotePlayerController
            // disabled, and its dynamic body is moved by physics.
            Assert.True(player.GetComponent<PlayerController>().enabled);
            Assert.False(player.GetComponent<RemotePlayerController>().enabled);
            Assert.Equal(RigidbodyType2D.Dynamic, player.GetComponent<Rigidbody2D>().bodyType);
            Assert.Same(player.transform, Object.FindFirstObjectByType<CinemachineCamera>().Follow);
            // The Cinemachine camera object is parented under the main camera's object.
            Assert.Same(Camera.main.gameObject, Object.FindFirstObjectByType<CinemachineCamera>().transform.parent.gameObject);
            // Zoom starts mid-range on app_config's step: min 10, max 60, speed 10.
            Assert.True(TestGame.WaitUntil(() => Camera.main.GetComponent<PixelPerfectCamera>().assetsPPU == 30));
        }

        [Fact]
        public void HoldingAMovementKeyWalksThePlayerAndTheCameraFollows()
        {
            var player = TestGame.EnterShelter();
            var start = player.transform.position;
            // The host holds W and then waits a little more, and the range below allows for frame
            // timing.
            TestGame.Run("hold w 1", "wait 0.2");
            var moved = player.transform.position - start;
            // W moves only along y, so x stays at zero to three decimals.
            Assert.Equal(0f, moved.x, 3);
            // Walking speed 3 from player_config for about one second.
            Assert.InRange(moved.y, 2.5f, 3.6f);
            // By the time the wait ends, the camera's y matches the player's to three decimals.
            Assert.Equal(player.transform.position.y, Object.FindFirstObjectByType<CinemachineCamera>().transform.position.y, 3);
        }

        [Fact]
        public void QuitSavesThePlayerPositionAndTheNextStartRestoresIt()
        {
            var player = TestGame.EnterShelter();
            // The folder is captured before the restart so that the next EnterShelter reuses it
            // instead of making a fresh temp folder.
            var data = Application.persistentDataPath;
            TestGame.Run("hold w 1", "wait 0.2");
            Vector2 stood = player.transform.position;
            // Progress, so that the hub's start keeps the save.
            TestGame.Resolve<IPlayerProgressService>().AddCoins(1);

            // The next start quits this game first, which saves the shelter.
            player = TestGame.EnterShelter(data, signIn: false);
            Assert.Contains("Игрок восстановлен на позиции", TestGame.Log);
            // Exact equality: the restored position is the saved one with no offset.
            Assert.Equal(stood, (Vector2)player.transform.position);
        }

        [Fact]
        public void BundlesLoadDependenciesFirstAndUnloadWhenTheLastReferenceGoes()
        {
            TestGame.StartServer();
            TestGame.Start("TestStartup");
            // Builds a catalog entry with only a windows URL, at the server's content/bundles path
            // for that name.
            ContentBundleEntry Entry(string name, params string[] dependsOn) => new ContentBundleEntry
            {
                name = name, depends_on = dependsOn,
                platforms = new ContentPlatforms { windows = new ContentBundleInfo { url = $"http://127.0.0.1:8000/content/bundles/{name}.bundle" } }
            };
            // A new manager rather than the container's, so it starts with no bundles tracked.
            var manager = new AssetBundleManager();
            manager.SetCatalog(new ContentCatalog
            {
                bundles = new[] { Entry("map_birch_grove", "shared_tiles"), Entry("map_dark_forest", "shared_tiles"), Entry("shared_tiles") }
            });

            // Runs frames until the load task finishes and returns its bundle.
            AssetBundle Load(string name) => TestGame.Await(manager.LoadBundleAsync(name));

            Assert.NotNull(Load("map_birch_grove"));
            Assert.True(manager.IsBundleLoaded("shared_tiles"));
            Assert.NotNull(Load("map_dark_forest"));
            // A name missing from the catalog yields null rather than an exception.
            Assert.Null(Load("no_such_bundle"));
            var log = TestGame.Log;
            Assert.True(log.IndexOf("Bundle 'shared_tiles' loaded") < log.IndexOf("Bundle 'map_birch_grove' loaded"));
            // The second map that needs shared_tiles reuses it and raises its count to two.
            Assert.Contains("Bundle 'shared_tiles' already loaded, refcount → 2", log);

            // Releasing a map unloads that map's bundle and drops one reference from its
            // dependency, which still has the other map's reference.
            manager.ReleaseBundle("map_birch_grove");
            Assert.False(manager.IsBundleLoaded("map_birch_grove"));
            Assert.True(manager.IsBundleLoaded("shared_tiles"));
            manager.ReleaseBundle("map_dark_forest");
            Assert.False(manager.IsBundleLoaded("shared_tiles"));
            // A release after the bundle is gone only logs and changes nothing.
            manager.ReleaseBundle("shared_tiles");
            Assert.Contains("ReleaseBundle('shared_tiles') called but bundle not tracked", TestGame.Log);

            // Unloaded for real: the same files load again. Loaded twice and released twice, its
            // dependency goes too.
            Assert.NotNull(Load("map_birch_grove"));
            // The second load of the same map adds a reference, so both releases below are needed
            // before shared_tiles unloads.
            Assert.NotNull(Load("map_birch_grove"));
            manager.ReleaseBundle("map_birch_grove");
            manager.ReleaseBundle("map_birch_grove");
            Assert.False(manager.IsBundleLoaded("shared_tiles"));

            // Two loads at once share one download of their dependency.
            var both = new[] { manager.LoadBundleAsync("map_birch_grove"), manager.LoadBundleAsync("map_dark_forest") };
            Assert.All(both, load => Assert.NotNull(TestGame.Await(load)));
            manager.ReleaseBundle("map_birch_grove");
            Assert.True(manager.IsBundleLoaded("shared_tiles"));
            manager.ReleaseBundle("map_dark_forest");
            Assert.False(manager.IsBundleLoaded("shared_tiles"));

            // A map without a bundles[] entry loads its bundle directly, and again once unloaded.
            var meta = DispatchProxy.Create<IMetaserverService, FakeMetaserver>();
            ((FakeMetaserver)meta).Json = "{\"maps\":[{\"slug\":\"birch_grove\",\"platforms\":{\"windows\":{\"url\":\"http://127.0.0.1:8000/content/bundles/map_birch_grove.bundle\"}}}]}";
            var loader = new MapLoaderService(meta, null);
            // Reads the maps list from the JSON; this map has no catalog entry, only its own
            // platform URL.
            TestGame.Await(loader.CheckForUpdatesAsync());
            Assert.NotNull(TestGame.Await(loader.LoadMapAsync("birch_grove")));
            loader.UnloadMap("birch_grove");
            Assert.NotNull(TestGame.Await(loader.LoadMapAsync("birch_grove")));
        }

        /// <summary>
        /// Invoke ignores which method is called and with what arguments, and always returns a
        /// successful Task of MetaserverResponse. It therefore serves only interface methods with
        /// that return type.
        /// </summary>
        private class FakeMetaserver : DispatchProxy
        {
            /// <summary>
            /// Set through a cast after Create, since DispatchProxy.Create takes no constructor
            /// arguments.
            /// </summary>
            internal string Json;

            protected override object Invoke(MethodInfo method, object[] args) =>
                Task.FromResult(new MetaserverResponse { Success = true, StatusCode = 200, RawJson = Json });
        }

        [Fact]
        public async Task MapInfoIsFoundByLocationSlugBeforeSlug()
        {
            TestGame.Start("TestStartup");
            var meta = DispatchProxy.Create<IMetaserverService, FakeMetaserver>();
            ((FakeMetaserver)meta).Json = "{\"version\":\"1\",\"maps\":[{\"slug\":\"a\",\"location_slug\":\"x\"},{\"slug\":\"x\",\"location_slug\":\"y\"}]}";
            var loader = new MapLoaderService(meta, null);
            // Before CheckForUpdatesAsync the loader knows no maps.
            Assert.False(loader.IsMapAvailable("x"));

            await loader.CheckForUpdatesAsync();
            // "x" is both map a's location_slug and map x's slug; the location_slug match wins, so
            // map a is returned.
            Assert.Equal("a", loader.GetMapInfo("x").slug);
            // "y" appears only as map x's location_slug.
            Assert.Equal("x", loader.GetMapInfo("y").slug);
            // No map has location_slug "a", so the lookup falls back to the slug.
            Assert.Equal("a", loader.GetMapInfo("a").slug);
            Assert.False(loader.IsMapAvailable("b"));
        }

        [Fact]
        public void SpawnPointIsANumberedMarkerElseTheLegacyOneElseNone()
        {
            var map = EngineHost.Prefab("map", root =>
            {
                foreach (var name in new[] { "spawn_player_1", "SPAWN_PLAYER_2", "Spawn_Player", "other" })
                    new GameObject(name).transform.SetParent(root.transform);
            });
            // Child 1 is SPAWN_PLAYER_2. It is picked below even though deactivated, so inactive
            // markers count and the prefix match ignores case.
            var marker = map.transform.GetChild(1).gameObject;
            marker.SetActive(false);

            // Sixty random picks are enough to see both numbered markers; Spawn_Player and other
            // are never chosen while a numbered marker exists.
            var picked = Enumerable.Range(0, 60).Select(_ => MapObjectFinder.FindRandomSpawnPoint(map).name).Distinct().OrderBy(n => n);
            Assert.Equal(new[] { "spawn_player_1", "SPAWN_PLAYER_2" }, picked);

            // DestroyImmediate removes the child at once, unlike Destroy, which defers to the end
            // of the frame. The GetChild indices therefore shift before the next lookup, leaving
            // Spawn_Player and other.
            Object.DestroyImmediate(map.transform.GetChild(0).gameObject);
            Object.DestroyImmediate(marker);
            Assert.Equal("Spawn_Player", MapObjectFinder.FindRandomSpawnPoint(map).name);
            // Child 0 is now Spawn_Player, and with only "other" left no spawn point is found.
            Object.DestroyImmediate(map.transform.GetChild(0).gameObject);
            Assert.Null(MapObjectFinder.FindRandomSpawnPoint(map));
        }

        [Fact]
        public void StreamerLoadsChunksAroundItsTargetAndUnloadsThoseLeftBehind()
        {
            TestGame.Start("TestStartup");
            var tile = ScriptableObject.CreateInstance<Tile>();
            var map = new GameObject("map");
            // Two layers, each with the same tile in cells x 0 to 11 of row 0.
            foreach (var name in new[] { "floor", "Collision" })
            {
                var layer = new GameObject(name, typeof(Tilemap), typeof(TilemapRenderer));
                layer.transform.SetParent(map.transform);
                for (int x = 0; x < 12; x++) layer.GetComponent<Tilemap>().SetTile(new Vector3Int(x, 0, 0), tile);
            }
            // One tinted cell shows whether chunk copies carry tile colors.
            map.transform.Find("floor").GetComponent<Tilemap>().SetColor(new Vector3Int(5, 0, 0), Color.red);
            // The only object tagged Player; moving it later shifts the streamed chunks.
            var target = new GameObject("target") { tag = "Player" };
            var go = new GameObject("streamer");
            var provider = go.AddComponent<LoadedMapChunkProvider>();
            // The excluded name is lowercase while the layer is "Collision". The chunk below still
            // holds only the floor copy, so the name match ignores case.
            provider.Initialize(map, 4, "collision");
            go.AddComponent<MapStreamer>().Configure(provider, 1, true);
            var streamer = go.GetComponent<MapStreamer>();

            string[] Chunks() => go.transform.Cast<Transform>().Select(t => t.name).OrderBy(n => n).ToArray();
            Assert.True(TestGame.WaitUntil(() => streamer.LoadedChunkCount == 9));
            Assert.Contains("Chunk_1_1", Chunks());
            var floor = go.transform.Find("Chunk_1_0").Cast<Transform>().Single();
            Assert.Equal("Layer_floor", floor.name);
            // With chunk size 4, chunk x index 1 covers cells 4 to 7, so the copy holds just those
            // four floor cells.
            Assert.Equal(new BoundsInt(4, 0, 0, 4, 1, 1), floor.GetComponent<Tilemap>().cellBounds);
            Assert.Equal(Color.red, floor.GetComponent<Tilemap>().GetColor(new Vector3Int(5, 0, 0)));
            // A chunk with no tiles still gets its object but no layer children.
            Assert.Empty(go.transform.Find("Chunk_0_1").Cast<Transform>());

            // x = 9 falls in cell chunk 2 (9 / 4 rounded down).
            target.transform.position = new Vector3(9, 0, 0);
            // The set stays at nine chunks while a new column appears, so chunks left behind are
            // unloaded as new ones load.
            Assert.True(TestGame.WaitUntil(() => Chunks().Length == 9 && Chunks().Contains("Chunk_3_1")));
            Assert.DoesNotContain("Chunk_0_0", Chunks());
            Assert.Contains("[MapStreamer] unload (0, 0)", TestGame.Log);
        }
    }
}

/*
 * Checks the shelter's systems through its scenes and a few components built by hand: the
 * placement panel with preview, turning and saving, a pause during loading, walking into a raid
 * zone and coming back, the raid-map modal when there is no matchmaking, the quest modal, the
 * inventory screen and the debug status log. Most tests start from TestGame.EnterShelter or
 * StartShelter and then drive keys, mouse and clicks, asserting on TestGame.Show, the log and the
 * scene.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Events;
using Interfaces;
using SceneBootLoaders;
using Services;
using Shelter;
using Ui.Inventory;
using Ui.Quest;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class ShelterSystemsTests
    {
        /// <summary>The shelter alone, not signed in: enough for its screens.</summary>
        private static ShelterBootLoader StartShelter()
        {
            TestGame.StartServer();
            TestGame.Start("Shelter");
            Assert.True(TestGame.WaitForLog("Убежище готово"));
            return Object.FindFirstObjectByType<ShelterBootLoader>();
        }

        /// <summary>
        /// Placed objects are the children of the ShelterObjects GameObject.
        /// </summary>
        private static Transform Placed() => GameObject.Find("ShelterObjects").transform;

        /// <summary>
        /// While placing, the preview object is named from the catalog id of what is being placed.
        /// </summary>
        private static GameObject Preview(string id) => GameObject.Find("Preview_" + id);

        [Fact]
        public void PlacementPanelPlacesATurnedObjectThatIsSavedAndThereAfterRestart()
        {
            TestGame.EnterShelter();
            string data = Application.persistentDataPath;
            TestGame.Run("key b");
            string panel = TestGame.Show();
            // The panel lists catalog entries with their prices; the generator is not among them.
            Assert.Contains("\"Кровать ($50)\"", panel);
            Assert.Contains("\"Фонарь ($10)\"", panel);
            Assert.DoesNotContain("Генератор", panel);
            // The key closes the open panel too.
            TestGame.Run("key b");
            Assert.DoesNotContain("Кровать", TestGame.Show());
            TestGame.Run("key b");

            // A cancelled placement leaves nothing behind and is not saved.
            TestGame.Run("click Фонарь", "key escape");
            Assert.Contains("Размещение отменено", TestGame.Log);
            Assert.True(TestGame.WaitUntil(() => Preview("lamp") == null));
            Assert.Contains("\"Готов к размещению\"", TestGame.Show());

            // The preview follows the mouse: placed at screen point (1060, 540), its x must match
            // that point in world space to 2 decimals.
            TestGame.Run("click Кровать", "mouse 1060 540");
            Assert.Contains("\"Размещение: Кровать\"", TestGame.Show());
            var expected = Camera.main.ScreenToWorldPoint(new Vector3(1060, 540, 0));
            Assert.Equal(expected.x, Preview("bed").transform.position.x, 2);
            // After moving to (1160, 600), the two e presses, the q press and the rotate button
            // leave the preview turned to 90 degrees.
            TestGame.Run("mouse 1160 600", "key e", "key e", "key q", "click RotateRightButton");
            expected = Camera.main.ScreenToWorldPoint(new Vector3(1160, 600, 0));
            Assert.Equal(new Vector2(expected.x, expected.y), (Vector2)Preview("bed").transform.position);
            Assert.Equal(90f, Preview("bed").transform.eulerAngles.z, 1);

            TestGame.Run("mouseclick");
            // A mouse click places the bed, and the save log reports one object.
            Assert.True(TestGame.WaitForLog("Убежище сохранено: 1 объектов"));
            var bed = Placed().Cast<Transform>().Single();
            Assert.Equal(90f, bed.eulerAngles.z, 1);
            Assert.Equal("bed", bed.GetComponent<ShelterObject>().GetData().CatalogId);
            Assert.Contains("\"Готов к размещению\"", TestGame.Show());

            // A pause while the saved state is still loading writes nothing over it.
            TestGame.ToHub(data, signIn: false);
            // On PlayerSpawnedEvent the private OnApplicationPause(true) is called through
            // reflection, so a pause lands while the saved state is still loading.
            TestGame.Resolve<IEventBus>().Subscribe<PlayerSpawnedEvent>(_ => typeof(ShelterBootLoader)
                .GetMethod("OnApplicationPause", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Object.FindFirstObjectByType<ShelterBootLoader>(), new object[] { true }));
            TestGame.Run("click btn-start-game");
            Assert.True(TestGame.WaitForLog("Убежище готово"));
            // The pause must not overwrite the save: one object is loaded and the reloaded
            // progress still holds exactly one, at the same position and angle.
            Assert.Contains("Загружено 1 объектов убежища", TestGame.Log);
            var progress = TestGame.Resolve<IPlayerProgressService>();
            Assert.True(TestGame.Await(progress.LoadProgressAsync()));
            Assert.Single(progress.PlayerProgress.ShelterObjects);
            var restored = Placed().Cast<Transform>().Single();
            Assert.Equal((Vector2)bed.position, (Vector2)restored.position);
            Assert.Equal(90f, restored.eulerAngles.z, 1);
        }

        [Fact]
        public void PlacementNeedsAPrefabAndTurnsInWrappingSteps()
        {
            TestGame.Start("TestStartup");
            var placement = new GameObject("Placement").AddComponent<ShelterObjectPlacement>();

            // With no prefab, placement does not start.
            placement.StartPlacement("crate", null);
            Assert.False(placement.IsPlacing);

            placement.StartPlacement("crate", EngineHost.Prefab("Crate"));
            // Angles wrap into 0 to 360: -45 degrees reads back as 315.
            placement.RotatePreview(-45f);
            Assert.Equal(315f, Preview("crate").transform.eulerAngles.z, 1);
            // Eight more 45-degree steps add up to 360 degrees, so the angle comes back to 315.
            for (int i = 0; i < 8; i++) placement.RotatePreview(45f);
            Assert.Equal(315f, Preview("crate").transform.eulerAngles.z, 1);
        }

        [Fact]
        public void WalkingIntoARaidZoneSavesQueuesJoinsTheMatchAndLoadsRaidAndTheWayBackEndsAtASpawnMarker()
        {
            // The player is put at (4.5, 4.5) and walks with w for two seconds, into the
            // dark_forest zone.
            TestGame.EnterShelter().transform.position = new Vector3(4.5f, 4.5f, 0f);
            TestGame.Run("hold w 2");
            Assert.True(TestGame.WaitUntil(() => SceneManager.GetActiveScene().name == "Raid", 30f));
            var log = TestGame.Log;
            string[] steps = { "Игрок вошел в зону рейда: Тёмный бор", "Вход в рейд: dark_forest", "Убежище сохранено", "Встали в очередь", "Матч найден", "Подключаемся к матчу" };
            Assert.All(steps, s => Assert.Contains(s, log));
            // The step indices in the log must already be in ascending order, so every step was
            // logged in the listed order.
            Assert.True(steps.Select(s => log.IndexOf(s)).SequenceEqual(steps.Select(s => log.IndexOf(s)).OrderBy(i => i)));
            Assert.Equal("dark_forest", RaidSessionContext.LocationSlug);
            Assert.Equal("raid", RaidSessionContext.LocationType);
            // The session context holds the slug, the type raid and a non-empty Nakama match id.
            Assert.False(string.IsNullOrEmpty(RaidSessionContext.NakamaMatchId));

            // Back in the shelter the player stands at a spawn marker, not in the zone: no new raid entry.
            Assert.True(TestGame.WaitForLog("GameMenu initialized"));
            // The log length marks where the way back begins, so later checks only look at text
            // logged after it.
            int mark = TestGame.Log.Length;
            TestGame.Run("key escape", "click btn-shelter");
            Assert.True(TestGame.WaitUntil(() => TestGame.Log.Substring(mark).Contains("Убежище готово"), 20f));
            TestGame.Run("wait 1");
            Assert.DoesNotContain("Игрок восстановлен на позиции", TestGame.Log.Substring(mark));
            Assert.DoesNotContain("Вход в рейд", TestGame.Log.Substring(mark));
            Assert.Equal("Shelter", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void WithoutMatchmakingAMapZoneOpensTheRaidModalWhoseStartLaunchesThePickedMap()
        {
            TestGame.EnterShelter(matchmaking: false);
            // A zone that came with a map is not injected: it reaches the manager without the bus.
            var zone = new GameObject("MapZone");
            // The zone sits on the player's position and is a trigger, so the overlap fires as
            // soon as the component is set up.
            zone.transform.position = GameObject.Find("LocalPlayer").transform.position;
            zone.AddComponent<BoxCollider2D>().isTrigger = true;
            zone.AddComponent<RaidEntryZone>().Configure("raid_field");
            Assert.True(TestGame.WaitForLog("показываем модалку выбора"));
            Assert.Contains("fallback на RaidZoneManager", TestGame.Log);

            string modal = TestGame.Show();
            // The first map, birch_grove, starts selected; clicking another map and then
            // birch_grove again gives the selection back to it.
            Assert.Contains("map-birch_grove (VisualElement) .raid-map-card .raid-map-card-selected", modal);
            Assert.Contains("\"Тёмный бор\"", modal);
            Assert.Contains("\"Заброшенная шахта\"", modal);
            TestGame.Run("click map-abandoned_mine", "click map-birch_grove");
            // The trailing newline shows that abandoned_mine's class list now ends after
            // raid-map-card, with no selected class.
            Assert.Contains("map-abandoned_mine (VisualElement) .raid-map-card\n", TestGame.Show());

            TestGame.Run("click btn-raid-start");
            Assert.Contains("Начинаем рейд: birch_grove", TestGame.Log);
            Assert.True(TestGame.WaitUntil(() => SceneManager.GetActiveScene().name == "RaidOffline", 20f));
            Assert.Equal("birch_grove", RaidSessionContext.LocationSlug);
            // A raid started from the modal runs offline and sets the offline location type.
            Assert.Equal("raid_offline", RaidSessionContext.LocationType);
        }

        [Fact]
        public void QuestModalShowsTheQuestAndRaisesAcceptAndDecline()
        {
            var loader = StartShelter();
            var modal = Object.FindFirstObjectByType<QuestModalController>(FindObjectsInactive.Include);
            var events = new List<string>();
            // The handlers record accept with the quest id and decline with no id, so the event
            // order can be checked at the end.
            modal.OnQuestAccepted += id => events.Add("accepted " + id);
            modal.OnQuestDeclined += () => events.Add("declined");
            var quest = new QuestModalController.QuestInfo
            {
                id = "wood_1", icon = "🪓", name = "Дрова на зиму", type = "Сбор", description = "Соберите дерево.",
                objectives = new List<string> { "Собрать 10 брёвен" },
                rewards = new List<QuestModalController.QuestReward> { new QuestModalController.QuestReward { text = "50 монет", type = "gold" } }
            };

            loader.ShowQuestModal(quest);
            string shown = TestGame.Show();
            Assert.Contains("quest-name (Label) \"Дрова на зиму\"", shown);
            // Objectives are shown with a checkbox mark in front, and a reward's type gives it an
            // extra class such as quest-reward-gold.
            Assert.Contains("\"☐  Собрать 10 брёвен\" .quest-objective", shown);
            Assert.Contains("\"50 монет\" .quest-reward .quest-reward-gold", shown);
            TestGame.Run("click btn-quest-accept");
            Assert.False(modal.gameObject.activeSelf);

            loader.ShowQuestModal(quest);
            TestGame.Run("click btn-quest-decline");
            loader.ShowQuestModal(quest);
            // The close button hides the modal without raising either event, so only one accept
            // and one decline are recorded.
            TestGame.Run("click quest-close");
            Assert.Equal(new[] { "accepted wood_1", "declined" }, events);
            Assert.False(modal.gameObject.activeSelf);
        }

        [Fact]
        public void TabTogglesTheInventoryWhoseSlotsShowTheirItemInTheDetail()
        {
            StartShelter();
            // Tab opens the inventory screen with no item selected, and a second Tab hides it
            // again.
            TestGame.Run("key tab");
            var inventory = Object.FindFirstObjectByType<InventoryScreenController>();
            Assert.NotNull(inventory);
            Assert.Contains("\"Выберите предмет\"", TestGame.Show());

            TestGame.Run("click slot-jacket");
            string shown = TestGame.Show();
            Assert.Contains("slot-jacket (VisualElement) .inv-slot .inv-slot-selected", shown);
            Assert.Contains("detail-icon-emoji (Label) \"🧥\"", shown);
            // Choosing the jacket slot marks it selected and shows its icon and its pocket count
            // in the detail panel.
            Assert.Contains("\"Карманы (2 слота)\"", shown);

            // Special slot 1 is filled through code and then clicked, which moves the selection
            // away from the jacket.
            inventory.SetSpecialSlot(1, "🔑", "Ключ от бункера");
            TestGame.Run("click slot-special-1");
            shown = TestGame.Show();
            Assert.Contains("\"🔑\" .inv-slot-mini-emoji", shown);
            Assert.Contains("detail-name (Label) \"Ключ от бункера\"", shown);
            // A special item's detail has no pockets section.
            Assert.DoesNotContain("pockets-title", shown);
            Assert.DoesNotContain("slot-jacket (VisualElement) .inv-slot .inv-slot-selected", shown);

            TestGame.Run("key tab");
            Assert.False(inventory.gameObject.activeSelf);
        }

        [Fact]
        public void StatusTextListsTheShelterSystemsAndRaidZones()
        {
            StartShelter();
            var controller = Object.FindFirstObjectByType<ShelterSceneController>();
            // Its debug info is on in the scene: the status shows in the log every 300 frames.
            Assert.True(TestGame.WaitForLog("RaidZoneManager: 2 доступных зон"));
            string status = TestGame.Log;
            Assert.Contains("ShelterBootLoader: Активен", status);
            Assert.Contains("ShelterCatalog: 4 объектов", status);
            Assert.Contains("ShelterObjectPlacement: Ожидание", status);
            Assert.Contains("RaidZoneManager: 2 доступных зон", status);

            // Writes one log line per available raid zone, with its name, difficulty and slug.
            controller.ShowAvailableRaidZones();
            Assert.Contains("- Тёмный бор (medium): dark_forest", TestGame.Log);
            Assert.Contains("- Заброшенная шахта (hard): abandoned_mine", TestGame.Log);
        }
    }
}

// The host's shelter systems in the Shelter scene: catalog, placement panel, raid zones, screens (not a Unity scene).
using System.Collections.Generic;
using SceneBootLoaders;
using Shelter;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>Shelter systems: catalog, placement, modals, raid zones.</summary>
        private static void ShelterSystems(ShelterBootLoader loader)
        {
            var catalog = new GameObject("ShelterCatalog").AddComponent<ShelterCatalog>();
            // The catalog's item list is set to four entries, and each CatalogItem call also
            // builds that item's prefab.
            Set(catalog, "items", new List<ShelterCatalogItem>
            {
                CatalogItem("bed", "Кровать", "building", 50),
                CatalogItem("garden_bed", "Грядка", "crop", 20),
                CatalogItem("lamp", "Фонарь", "decoration", 10),
                CatalogItem("generator", "Генератор", "machine", 200)
            });
            var placement = new GameObject("ShelterObjectPlacement").AddComponent<ShelterObjectPlacement>();
            // The boot loader gets the same placement and catalog instances as the panel, plus an
            // empty ShelterObjects transform as its container.
            Set(loader, "shelterObjectPlacement", placement);
            Set(loader, "shelterCatalog", catalog);
            Set(loader, "shelterObjectsContainer", new GameObject("ShelterObjects").transform);
            // The panel reuses these same catalog and placement objects, so the loader and the UI
            // act on one shared state.
            PlacementPanel(catalog, placement);

            // Full-width strips between the spawn markers' rows (y 4.5 and 25.5): two seconds' walk up
            // from the bottom ones, down from the top ones; walking sideways never enters one.
            RaidZone(10f, "dark_forest", "Тёмный бор", "medium");
            RaidZone(20f, "abandoned_mine", "Заброшенная шахта", "hard");

            // Each overlay starts inactive, drawn over the other screens with sorting order 10.
            Overlay<Ui.Inventory.InventoryScreenController>("InventoryScreen");
            Overlay<Ui.Raid.RaidModalController>("RaidModal");
            Overlay<Ui.Quest.QuestModalController>("QuestModal");
        }

        private static ShelterCatalogItem CatalogItem(string id, string name, string type, int cost)
        {
            // The prefab is named "Shelter_" plus the id, for example Shelter_bed, and holds only
            // a SpriteRenderer.
            var prefab = EngineHost.Prefab("Shelter_" + id, go => go.AddComponent<SpriteRenderer>());
            return new ShelterCatalogItem { catalogId = id, name = name, objectType = type, cost = cost, prefab = prefab };
        }

        /// <summary>The uGUI placement panel: item list, cancel and rotate buttons, mode text.</summary>
        private static void PlacementPanel(ShelterCatalog catalog, ShelterObjectPlacement placement)
        {
            var canvas = new GameObject("PlacementCanvas", typeof(RectTransform), typeof(Canvas));
            var panel = UiChild<Image>(canvas, "PlacementPanel").gameObject;
            var list = new GameObject("ObjectsList", typeof(RectTransform));
            list.transform.SetParent(panel.transform, false);
            // The controller sits on the canvas, while the panel it shows and hides is a child of
            // that canvas.
            var ui = canvas.AddComponent<ShelterPlacementUIController>();
            Set(ui, "shelterCatalog", catalog);
            Set(ui, "shelterObjectPlacement", placement);
            Set(ui, "placementUI", panel);
            Set(ui, "objectsContainer", list.transform);
            // The button template is built as an asset: a null parent makes it a root, and its
            // label is empty.
            Set(ui, "objectButtonPrefab", EngineHost.BuildAsset(() => UiButton(null, "ObjectButton", "").gameObject));
            Set(ui, "cancelButton", UiButton(panel, "CancelButton", "Отмена"));
            Set(ui, "rotateLeftButton", UiButton(panel, "RotateLeftButton", "↺ 45°"));
            Set(ui, "rotateRightButton", UiButton(panel, "RotateRightButton", "↻ 45°"));
            // The mode text starts with a fixed message and is then passed to the controller.
            var mode = UiChild<Text>(panel, "ModeText");
            mode.text = "Готов к размещению";
            Set(ui, "currentModeText", mode);
        }

        private static void RaidZone(float y, string slug, string raidName, string difficulty)
        {
            var go = new GameObject("RaidEntryZone_" + slug);
            // A zone centred at x 20 with width 40 spans x 0 to 40.
            go.transform.position = new Vector3(20f, y, 0f);
            var box = go.AddComponent<BoxCollider2D>();
            // With a height of 1.5, the zones at y 10 and 20 cover 9.25 to 10.75 and 19.25 to
            // 20.75.
            box.size = new Vector2(40f, 1.5f);
            box.isTrigger = true;
            // Configure receives the zone's slug, its display name and its difficulty.
            go.AddComponent<RaidEntryZone>().Configure(slug, raidName, difficulty);
        }
    }
}

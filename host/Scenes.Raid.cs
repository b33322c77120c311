// The host's raid scenes: Raid, RaidOffline, Field and LocationSelect (not Unity scenes).
using Network;
using SceneBootLoaders;
using Ui;
using Ui.Raid;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>The online raid: the built-in map template "Raid", its boot loader, the match's players and the raid screens.</summary>
        private static void Raid()
        {
            new GameObject("Raid");
            new GameObject("RaidBootLoader").AddComponent<RaidBootLoader>();
            Gameplay();
            new GameObject("ContainerView").AddComponent<ContainerViewController>();
            Inactive("RaidResults").AddComponent<RaidResultsController>();
            TouchControls();
        }

        private static void RaidOffline()
        {
            var spawner = Gameplay();
            Set(new GameObject("RaidOfflineBootLoader").AddComponent<RaidOfflineBootLoader>(), "playerSpawnManager", spawner);
            TouchControls();
        }

        /// <summary>The older shared raid: the built-in map "Field" and its boot loader, which joins a match.</summary>
        private static void Field()
        {
            new GameObject("Field");
            new GameObject("FieldBootLoader").AddComponent<FieldBootLoader>();
            Gameplay();
            TouchControls();
        }

        private static void LocationSelect()
        {
            new GameObject("LocationSelect").AddComponent<LocationSelectController>();
        }

        /// <summary>What each gameplay scene holds: the spawner with the player prefab, the camera, the game menu and its uGUI button.</summary>
        private static PlayerSpawnManager Gameplay()
        {
            var spawner = Set(new GameObject("PlayerSpawnManager").AddComponent<PlayerSpawnManager>(), "playerPrefab", PlayerPrefab());
            CameraRig();
            new GameObject("GameMenu").AddComponent<GameMenuController>();
            var canvas = new GameObject("MenuCanvas", typeof(RectTransform), typeof(Canvas));
            UiChild<Button>(canvas, "MenuButton").gameObject.AddComponent<MenuButtonBridge>();
            return spawner;
        }
    }
}

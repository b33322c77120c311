// The host's Shelter scene and the player prefab and camera rig the gameplay scenes share (not a Unity scene).
using Characters.Player;
using SceneBootLoaders;
using Shelter;
using Ui.Control;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>The Shelter scene's matchmaking setting: off, a raid zone opens the raid modal.</summary>
        internal static bool Matchmaking = true;

        private static void Shelter()
        {
            CameraRig();
            var loader = Set(new GameObject("ShelterBootLoader").AddComponent<ShelterBootLoader>(), "playerPrefab", PlayerPrefab());
            Set(loader, "useMatchmaking", Matchmaking);
            ShelterSystems(loader);
            new GameObject("RaidZoneManager").AddComponent<RaidZoneManager>();
            // Its debug info on: the status of the shelter systems and raid zones is logged every 300 frames.
            Set(new GameObject("ShelterSceneController").AddComponent<ShelterSceneController>(), "showDebugInfo", true);
            // The user id display reads the Nakama session in Awake, so it lives past sign-in.
            var user = new GameObject("UserCanvas", typeof(RectTransform), typeof(Canvas));
            Set(UiChild<Ui.DisplayData.DisplayUser>(user, "User"), "text", TmpLabel(user, "UserText"));
            TouchControls();
        }

        /// <summary>
        /// The player prefab: Rigidbody2D, non-trigger box collider, PlayerController and
        /// RemotePlayerController (both off: the spawner enables one), tag Player.
        /// </summary>
        internal static GameObject PlayerPrefab()
        {
            return EngineHost.Prefab("Player", go =>
            {
                go.tag = "Player";
                go.AddComponent<Rigidbody2D>();
                go.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
                go.AddComponent<PlayerController>().enabled = false;
                go.AddComponent<RemotePlayerController>().enabled = false;
            });
        }

        /// <summary>
        /// The main camera (tag MainCamera): Camera, PixelPerfectCamera, PixelPerfectCameraZoom and
        /// CameraFollowController, which sets the Cinemachine camera child on the local player.
        /// </summary>
        internal static GameObject CameraRig()
        {
            var rig = new GameObject("Main Camera") { tag = "MainCamera" };
            rig.transform.position = new Vector3(0, 0, -10);
            var virtualCamera = new GameObject("CinemachineCamera");
            virtualCamera.transform.SetParent(rig.transform, false);
            virtualCamera.AddComponent<CinemachineCamera>();
            rig.AddComponent<Camera>();
            Set(rig.AddComponent<PixelPerfectCameraZoom>(), "camera", rig.AddComponent<PixelPerfectCamera>());
            rig.AddComponent<CameraFollowController>();
            return rig;
        }
    }
}

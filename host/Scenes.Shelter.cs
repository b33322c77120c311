// The host's Shelter scene and the player prefab and camera rig the gameplay scenes share (not a Unity scene).
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        private static void Shelter()
        {
        }

        /// <summary>Shelter systems: catalog, placement, modals, raid zones (filled by the shelter-systems part).</summary>
        static partial void ShelterSystems(GameObject bootLoader);

        /// <summary>The player prefab: Rigidbody2D, box collider, PlayerController, RemotePlayerController, tag Player.</summary>
        internal static GameObject PlayerPrefab()
        {
            return EngineHost.Prefab("Player");
        }

        /// <summary>The main camera with its follow and zoom components.</summary>
        internal static GameObject CameraRig()
        {
            return new GameObject("Main Camera");
        }
    }
}

/*
 * Points a Cinemachine camera at the local player's transform when the event bus reports that
 * player spawned, and clears the target when the local player despawns. Subscription happens in
 * OnEnable or Start, whichever first finds the injected bus set, and is undone in OnDisable. A
 * flag keeps the two handlers from being registered twice.
 */
using Common.Logging;
using Events;
using Reflex.Attributes;
using Unity.Cinemachine;
using UnityEngine;
using Logger = Common.Logging.Logger;

namespace Ui.Control
{
    /// <summary>
    /// Подцепляет CinemachineCamera к своему мобу.
    /// DI: IEventBus.
    /// </summary>
    [DisallowMultipleComponent]
    public class CameraFollowController : MonoBehaviour
    {
        private const string TAG = "CameraFollow";

        /// <summary>
        /// If left unassigned in the inspector, Awake fills it from the children, inactive ones
        /// included.
        /// </summary>
        [SerializeField] private CinemachineVirtualCameraBase virtualCamera;

        [Inject] private IEventBus eventBus;

        /// <summary>
        /// True while both handlers are registered; it stops a second subscription when OnEnable
        /// and Start both get the bus, and tells OnDisable whether there is anything to remove.
        /// </summary>
        private bool subscribed;

        private void Awake()
        {
            if (virtualCamera == null)
            {
                virtualCamera = GetComponentInChildren<CinemachineVirtualCameraBase>(true);
            }
        }

        private void OnEnable()
        {
            TrySubscribe();
        }

        // Reflex внедряется после Awake/OnEnable — повторная попытка в Start
        private void Start()
        {
            TrySubscribe();
        }

        private void OnDisable()
        {
            if (subscribed && eventBus != null)
            {
                eventBus.Unsubscribe<PlayerSpawnedEvent>(OnPlayerSpawned);
                eventBus.Unsubscribe<LocalPlayerDespawnedEvent>(OnLocalPlayerDespawned);
                subscribed = false;
            }
        }

        private void TrySubscribe()
        {
            if (subscribed || eventBus == null) return;
            eventBus.Subscribe<PlayerSpawnedEvent>(OnPlayerSpawned);
            eventBus.Subscribe<LocalPlayerDespawnedEvent>(OnLocalPlayerDespawned);
            subscribed = true;
        }

        private void OnPlayerSpawned(PlayerSpawnedEvent evt)
        {
            // Только СВОЙ моб — чужой Follow не выставляем.
            if (!evt.IsLocalPlayer || evt.PlayerTransform == null) return;
            if (virtualCamera == null)
            {
                Logger.Warning("VirtualCamera не привязана — Follow не выставлен", TAG);
                return;
            }

            virtualCamera.Follow = evt.PlayerTransform;
            virtualCamera.LookAt = evt.PlayerTransform;
            Logger.Debug($"Follow → {evt.PlayerTransform.name}", TAG);
        }

        private void OnLocalPlayerDespawned(LocalPlayerDespawnedEvent _)
        {
            if (virtualCamera == null) return;
            // Cleared without checking which transform was being followed, since the event's data
            // is not used.
            virtualCamera.Follow = null;
            virtualCamera.LookAt = null;
            Logger.Debug("Follow очищен", TAG);
        }
    }
}

using System.Collections.Generic;
using Common.Logging;
using Events;
using Reflex.Attributes;
using SceneBootLoaders;
using UnityEngine;
using Logger = Common.Logging.Logger;

namespace Shelter
{
    /// <summary>
    /// Scene singleton of the shelter's raid zones. A zone's raid request (the bus event, or the
    /// zone's direct call when it has no bus) enters the raid through ShelterBootLoader.EnterRaid
    /// with the zone's slug.
    /// </summary>
    public class RaidZoneManager : MonoBehaviour
    {
        private const string TAG = "RaidZoneManager";

        [Inject] private IEventBus eventBus;

        /// <summary>
        /// Set in Awake, so other components can read it from Start on.
        /// </summary>
        public static RaidZoneManager Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        private void Start()
        {
            eventBus?.Subscribe<RaidEntryRequestedEvent>(OnRaidEntryRequested);
        }

        private void OnDestroy()
        {
            eventBus?.Unsubscribe<RaidEntryRequestedEvent>(OnRaidEntryRequested);
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// The active zones in the loaded scenes, map zones included; searched on every call.
        /// </summary>
        public List<RaidEntryZone> GetAvailableRaidZones()
        {
            return new List<RaidEntryZone>(FindObjectsByType<RaidEntryZone>(FindObjectsInactive.Exclude, FindObjectsSortMode.None));
        }

        public void OnPlayerEnterRaidZone(RaidEntryZone zone, GameObject player)
        {
            EnterRaid(zone.LocationSlug);
        }

        public void OnPlayerExitRaidZone(RaidEntryZone zone, GameObject player)
        {
            Logger.Debug($"Игрок покинул зону рейда: {zone.LocationSlug}", TAG);
        }

        private void OnRaidEntryRequested(RaidEntryRequestedEvent evt)
        {
            EnterRaid(evt.LocationSlug);
        }

        private void EnterRaid(string locationSlug)
        {
            var bootLoader = FindFirstObjectByType<ShelterBootLoader>();
            if (bootLoader == null)
            {
                Logger.Warning($"ShelterBootLoader не найден — вход в рейд '{locationSlug}' невозможен", TAG);
                return;
            }

            bootLoader.EnterRaid(locationSlug);
        }
    }
}

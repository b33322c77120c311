/*
 * Turns a 2D trigger area into a raid entry point. When a collider tagged Player enters, it starts
 * the optional ambient loop and particle effect and announces the configured location, name and
 * difficulty. On exit it stops both and announces a dismissal. Announcements go through the
 * injected event bus or, if injection did not happen, straight to a RaidZoneManager found in the
 * scene. The AudioSource is created in Start, so sound works only for entries after Start has run;
 * SetActive gates both trigger callbacks and silences the effects when switched off.
 */
using UnityEngine;
using Reflex.Attributes;
using Events;
using Common.Logging;
using Logger = Common.Logging.Logger;

namespace Shelter
{
    /// <summary>
    /// Зона входа в рейд. При входе игрока публикует запрос на вход в рейд,
    /// при выходе — отмену запроса.
    /// </summary>
    public class RaidEntryZone : MonoBehaviour
    {
        /// <summary>
        /// Filled by Reflex injection; while it stays null, the enter and exit handlers fall back
        /// to calling RaidZoneManager directly.
        /// </summary>
        [Inject] private IEventBus eventBus;

        [Header("Raid Settings")]
        [SerializeField] private string locationSlug = "raid_field";
        [SerializeField] private string raidName = "Поле";
        [SerializeField] private string difficulty = "easy";
        [SerializeField] private string[] requiredItems; // Предметы, необходимые для входа
        
        [Header("Visual Effects")]
        [SerializeField] private ParticleSystem zoneEffect;
        [SerializeField] private Light zoneLight;
        [SerializeField] private Color zoneColor = Color.cyan;
        
        [Header("Audio")]
        [SerializeField] private AudioClip zoneAmbientSound;
        [SerializeField] private float audioVolume = 0.5f;
        
        /// <summary>
        /// Created in InitializeAudio only when an ambient clip is assigned and null otherwise,
        /// which turns every sound step below into a no-op.
        /// </summary>
        private AudioSource audioSource;
        /// <summary>
        /// Cleared by SetActive(false); while false, both enter and exit triggers return early, so
        /// a player who leaves during that time produces no dismissal.
        /// </summary>
        private bool isActive = true;

        // Метод для конфигурации зоны входа в рейд
        public void Configure(string locationSlug, string raidName = null, string difficulty = null)
        {
            // The slug is always replaced, even by null or empty, while name and difficulty keep
            // their current values when the argument is null or empty, so Configure("raid_forest")
            // leaves raidName and difficulty as set in the inspector.
            this.locationSlug = locationSlug;
            if (!string.IsNullOrEmpty(raidName))
                this.raidName = raidName;
            if (!string.IsNullOrEmpty(difficulty))
                this.difficulty = difficulty;
        }
        
        public string LocationSlug => locationSlug;
        public string RaidName => raidName;
        public string Difficulty => difficulty;

        private void Start()
        {
            InitializeAudio();
            InitializeVisuals();
            Logger.Debug($"RaidEntryZone инициализирован: {raidName} ({difficulty})", "RaidEntryZone");
        }

        private void InitializeAudio()
        {
            if (zoneAmbientSound != null)
            {
                // Added at runtime with playOnAwake off and looping on, so the clip starts only on
                // player entry and repeats until exit or deactivation.
                audioSource = gameObject.AddComponent<AudioSource>();
                audioSource.clip = zoneAmbientSound;
                audioSource.volume = audioVolume;
                audioSource.loop = true;
                audioSource.playOnAwake = false;
            }
        }

        private void InitializeVisuals()
        {
            if (zoneLight != null)
            {
                zoneLight.color = zoneColor;
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (!isActive) return;
            
            // Only colliders tagged Player count; any other object entering the trigger is
            // ignored.
            if (other.CompareTag("Player"))
            {
                OnPlayerEnter(other.gameObject);
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (!isActive) return;
            
            if (other.CompareTag("Player"))
            {
                OnPlayerExit(other.gameObject);
            }
        }

        private void OnPlayerEnter(GameObject player)
        {
            Logger.Debug($"Игрок вошел в зону рейда: {raidName} ({locationSlug})", "RaidEntryZone");
            
            // Звук
            if (audioSource != null && !audioSource.isPlaying)
            {
                // The isPlaying check keeps a second entry from restarting the loop from the
                // beginning.
                audioSource.Play();
            }
            
            // Частицы
            if (zoneEffect != null && !zoneEffect.isPlaying)
            {
                zoneEffect.Play();
            }

            if (eventBus != null)
            {
                eventBus.Publish(new RaidEntryRequestedEvent
                {
                    LocationSlug = locationSlug,
                    RaidName = raidName,
                    Difficulty = difficulty
                });
            }
            else
            {
                Logger.Warning("eventBus не инжектирован в RaidEntryZone, fallback на RaidZoneManager", "RaidEntryZone");
                // The scene is searched on every entry; if no manager exists, the request is
                // dropped after the warning.
                var manager = FindObjectOfType<RaidZoneManager>();
                manager?.OnPlayerEnterRaidZone(this, player);
            }
        }
        
        private void OnPlayerExit(GameObject player)
        {
            Logger.Debug($"Игрок вышел из зоны рейда: {raidName} ({locationSlug})", "RaidEntryZone");
            
            // Останавливаем звук
            if (audioSource != null && audioSource.isPlaying)
            {
                audioSource.Stop();
            }
            
            // Останавливаем частицы
            if (zoneEffect != null && zoneEffect.isPlaying)
            {
                zoneEffect.Stop();
            }

            if (eventBus != null)
            {
                eventBus.Publish(new RaidEntryDismissedEvent { LocationSlug = locationSlug });
            }
            else
            {
                // Same fallback as on entry, but without the warning.
                var manager = FindObjectOfType<RaidZoneManager>();
                manager?.OnPlayerExitRaidZone(this, player);
            }
        }
        
        public bool CanPlayerEnter(GameObject player)
        {
            return true;
        }
        
        public void SetActive(bool active)
        {
            isActive = active;
            
            // Only deactivation touches the effects; reactivation leaves them stopped until the
            // next player entry.
            if (!active)
            {
                // Если зона становится неактивной, останавливаем все эффекты
                if (audioSource != null && audioSource.isPlaying)
                {
                    audioSource.Stop();
                }
                
                if (zoneEffect != null && zoneEffect.isPlaying)
                {
                    zoneEffect.Stop();
                }
            }
        }
    }
}

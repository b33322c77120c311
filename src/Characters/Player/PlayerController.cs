using Configs;
using Interfaces;
using Network.Data;
using Reflex.Attributes;
using UnityEngine;

namespace Characters.Player
{
    /// <summary>
    /// The local player: WASD or arrows move the Rigidbody2D at the PlayerConfig speeds, Shift runs.
    /// In a match it sends its input every sendInterval and is corrected by the server's position.
    /// Spawners keep it disabled until the map is ready; disabled, it neither moves nor corrects.
    /// </summary>
    public class PlayerController : MonoBehaviour
    {
        [Inject] private IConfigService configService;
        [Inject] private INakamaService nakamaService;
        [Inject] private IMatchmakingService matchmakingService;

        [SerializeField] private ClientInterpolationConfig interpolation = new ClientInterpolationConfig();

        /// <summary>
        /// Used while PlayerConfig is not loaded or has no speed.
        /// </summary>
        [SerializeField] private float defaultWalkingSpeed = 3f;
        [SerializeField] private float defaultRunningSpeed = 5f;

        private Rigidbody2D body;
        private float sendTimer;
        private int sequence;

        private void Awake()
        {
            body = GetComponent<Rigidbody2D>();
        }

        private void Update()
        {
            var move = new Vector2(Axis(KeyCode.A, KeyCode.LeftArrow, KeyCode.D, KeyCode.RightArrow),
                Axis(KeyCode.S, KeyCode.DownArrow, KeyCode.W, KeyCode.UpArrow)).normalized;
            bool running = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            Vector2 velocity = move * (running ? RunningSpeed : WalkingSpeed);

            body.linearVelocity = velocity;

            sendTimer += Time.deltaTime;
            if (sendTimer >= interpolation.sendInterval)
            {
                sendTimer = 0f;
                SendInput(move, running);
            }
        }

        private void OnDisable()
        {
            body.linearVelocity = Vector2.zero;
        }

        /// <summary>
        /// Server reconciliation: within ignoreDistance nothing changes, up to correctDistance the
        /// position is nudged, up to teleportDistance pulled halfway, beyond it set to the server's.
        /// </summary>
        public void OnServerUpdate(PlayerPositionUpdate update)
        {
            if (!enabled || update == null)
            {
                return;
            }

            Vector2 current = transform.position;
            float distance = Vector2.Distance(current, update.position);
            if (distance < interpolation.ignoreDistance)
            {
                return;
            }

            Vector2 corrected = distance >= interpolation.teleportDistance ? update.position
                : Vector2.Lerp(current, update.position, distance >= interpolation.correctDistance ? 0.5f : 0.1f);
            transform.position = new Vector3(corrected.x, corrected.y, transform.position.z);
        }

        private float WalkingSpeed => configService?.PlayerConfig?.PlayerWalkingSpeed > 0
            ? configService.PlayerConfig.PlayerWalkingSpeed : defaultWalkingSpeed;

        private float RunningSpeed => configService?.PlayerConfig?.PlayerRunningSpeed > 0
            ? configService.PlayerConfig.PlayerRunningSpeed : defaultRunningSpeed;

        private static float Axis(KeyCode negative, KeyCode negativeAlt, KeyCode positive, KeyCode positiveAlt)
        {
            float value = 0f;
            if (Input.GetKey(negative) || Input.GetKey(negativeAlt)) value -= 1f;
            if (Input.GetKey(positive) || Input.GetKey(positiveAlt)) value += 1f;
            return value;
        }

        /// <summary>
        /// Sends CLIENT_INPUT when in a match; JSON or binary as AppConfig.UseBinaryProtocol says.
        /// </summary>
        private void SendInput(Vector2 move, bool running)
        {
            if (nakamaService == null || matchmakingService == null || !matchmakingService.IsInMatch())
            {
                return;
            }

            var input = new ClientInputData
            {
                sequence = ++sequence,
                move_x = move.x,
                move_y = move.y,
                is_running = running,
                position_x = transform.position.x,
                position_y = transform.position.y
            };
            bool binary = configService?.AppConfig?.UseBinaryProtocol == true;
            _ = nakamaService.SendClientInputAsync(matchmakingService.CurrentMatch.MatchId, input, binary);
        }
    }
}

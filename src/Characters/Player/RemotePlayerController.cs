using System.Collections.Generic;
using Configs;
using Network.Data;
using UnityEngine;

namespace Characters.Player
{
    /// <summary>
    /// Another player of the match, moved only by server updates: positions are buffered and shown
    /// jitterBufferDelay late, interpolated between the two updates around that time; a jump
    /// beyond teleportThreshold is taken at once. Disabled, it ignores updates.
    /// </summary>
    public class RemotePlayerController : MonoBehaviour
    {
        [SerializeField] private ClientInterpolationConfig interpolation = new ClientInterpolationConfig();

        private readonly List<(float time, Vector2 position)> buffer = new List<(float, Vector2)>();

        public void OnPositionUpdate(PlayerPositionUpdate update)
        {
            if (!enabled || update == null)
            {
                return;
            }

            buffer.Add((Time.time, update.position));
        }

        private void Update()
        {
            float now = Time.time;
            // Old entries go, but the newest always stays as the resting target.
            while (buffer.Count > 1 && now - buffer[0].time > interpolation.maxBufferAge)
            {
                buffer.RemoveAt(0);
            }

            if (buffer.Count == 0)
            {
                return;
            }

            Vector2 target = TargetAt(now - interpolation.jitterBufferDelay);
            Vector2 current = transform.position;
            if (Vector2.Distance(current, target) > interpolation.teleportThreshold)
            {
                target = buffer[buffer.Count - 1].position;
                buffer.RemoveRange(0, buffer.Count - 1);
            }

            transform.position = new Vector3(target.x, target.y, transform.position.z);
        }

        private void OnDisable()
        {
            buffer.Clear();
        }

        /// <summary>
        /// The position at renderTime between the buffered updates, clamped to the oldest and newest.
        /// </summary>
        private Vector2 TargetAt(float renderTime)
        {
            for (int i = buffer.Count - 1; i > 0; i--)
            {
                var (fromTime, from) = buffer[i - 1];
                var (toTime, to) = buffer[i];
                if (fromTime <= renderTime)
                {
                    return toTime > fromTime ? Vector2.Lerp(from, to, (renderTime - fromTime) / (toTime - fromTime)) : to;
                }
            }

            return buffer[0].position;
        }
    }
}

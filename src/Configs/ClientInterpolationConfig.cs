/*
 * Holds client interpolation settings as a plain serializable object that Json.NET fills by the
 * listed keys. Any key missing from the input keeps the default set on its field, because the
 * field initializers run when the object is constructed.
 */
using Newtonsoft.Json;

namespace Configs
{
    [System.Serializable]
    public class ClientInterpolationConfig
    {
        [JsonProperty("maxBufferAge")] public float maxBufferAge = 2.0f;

        [JsonProperty("sendInterval")] public float sendInterval = 0.1f;

        [JsonProperty("ignoreDistance")] public float ignoreDistance = 1.0f;

        [JsonProperty("correctDistance")] public float correctDistance = 2.5f;

        [JsonProperty("teleportDistance")] public float teleportDistance = 5.0f;

        [JsonProperty("jitterBufferDelay")] public float jitterBufferDelay = 0.075f;

        [JsonProperty("teleportThreshold")] public float teleportThreshold = 3f;

        [JsonProperty("minDistanceToTarget")] public float minDistanceToTarget = 0.5f;
    }
}

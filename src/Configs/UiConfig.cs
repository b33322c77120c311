/*
 * Holds camera zoom settings that are read by JSON key; the integer defaults 10 and 60 are stored
 * as floats.
 */
using Newtonsoft.Json;

namespace Configs
{
    [System.Serializable]
    public class UiConfig
    {
        [JsonProperty("cameraZoomSpeed")] public float cameraZoomSpeed = 10f;
        [JsonProperty("cameraZoomMin")] public float cameraZoomMin = 10;
        [JsonProperty("cameraZoomMax")] public float cameraZoomMax = 60;
    }
}

namespace Configs
{
    /// <summary>
    /// The "app_config" RPC data: client settings.
    /// </summary>
    public class AppConfig
    {
        public float CameraZoomSpeed;
        public float CameraZoomMin;
        public float CameraZoomMax;
        /// <summary>Match data (client input, delta updates) as BinaryProtocol bytes instead of JSON.</summary>
        public bool UseBinaryProtocol;
        public bool EnableNetworkDebugLogs;
        public BinaryProtocolConfig BinaryProtocol;
    }

    /// <summary>
    /// Settings of Network.Binary.BinaryProtocol; version names the byte layout.
    /// </summary>
    public class BinaryProtocolConfig
    {
        public string version;
    }
}

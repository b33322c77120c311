namespace Configs
{
    /// <summary>
    /// Backend endpoint shared by the Nakama client: scheme and host.
    /// </summary>
    public static class BackendConfig
    {
        public static string Protocol = "http";
        public static string Host = "127.0.0.1";
    }

    /// <summary>
    /// Where the Nakama API listens.
    /// </summary>
    public static class NakamaConfig
    {
        public static string ApiHost = "127.0.0.1";
        public static int Port = 7350;
    }

    /// <summary>
    /// The metaserver REST API: BaseUrl without a trailing slash, Host without scheme.
    /// </summary>
    public static class MetaserverConfig
    {
        public static string BaseUrl = "http://127.0.0.1:8000";
        public static string Host = "127.0.0.1:8000";
    }
}

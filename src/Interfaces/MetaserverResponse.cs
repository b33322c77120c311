namespace Interfaces
{
    /// <summary>
    /// Result of one metaserver REST call; StatusCode is 0 when no reply arrived.
    /// </summary>
    public class MetaserverResponse
    {
        public bool Success { get; set; }
        public int StatusCode { get; set; }
        public string RawJson { get; set; }
        public string Error { get; set; }
    }
}

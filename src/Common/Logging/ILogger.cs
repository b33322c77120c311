namespace Common.Logging
{
    /// <summary>
    /// Injectable form of <see cref="Logger"/>.
    /// </summary>
    public interface ILogger
    {
        void Debug(string message, string tag);
        void Info(string message, string tag);
        void Warning(string message, string tag);
        void Error(string message, string tag);
    }
}

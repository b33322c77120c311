namespace Common.Logging
{
    /// <summary>
    /// <see cref="ILogger"/> that forwards to the static <see cref="Logger"/>.
    /// </summary>
    public class GameLogger : ILogger
    {
        public void Debug(string message, string tag) => Logger.Debug(message, tag);

        public void Info(string message, string tag) => Logger.Info(message, tag);

        public void Warning(string message, string tag) => Logger.Warning(message, tag);

        public void Error(string message, string tag) => Logger.Error(message, tag);
    }
}

namespace Common.Logging
{
    /// <summary>
    /// The bound <see cref="ILogger"/>.
    /// </summary>
    public class GameLogger : ILogger
    {
    }
}

namespace Common.Logging
{
    /// <summary>
    /// Injectable form of <see cref="Logger"/>; its users only hold it, so it has no members yet.
    /// </summary>
    public interface ILogger
    {
    }
}

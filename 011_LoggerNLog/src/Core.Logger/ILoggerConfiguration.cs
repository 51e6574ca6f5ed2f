namespace Core.Logger
{
    /// <summary>
    /// What a logger provider is set up with.
    /// </summary>
    public interface ILoggerConfiguration
    {
    }
}

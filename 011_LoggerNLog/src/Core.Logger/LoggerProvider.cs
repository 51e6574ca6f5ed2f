using ILogger = Logger.ILogger;

namespace Core.Logger
{
    /// <summary>
    /// Makes the logger of a library; the last provider made is the one the extensions write through.
    /// </summary>
    public abstract class LoggerProvider<TLogger, TConfig>
        where TLogger : ILogger
        where TConfig : ILoggerConfiguration
    {
        protected abstract TLogger Logger { get; set; }

        public abstract void Init(TConfig configuration);

        protected LoggerProvider()
        {
            LoggerExtension.CurrentLogger = () => Logger;
        }
    }
}

using System;
using System.Runtime.CompilerServices;
using ILogger = Logger.ILogger;

namespace Core.Logger
{
    public static class LoggerExtension
    {
        internal static Func<ILogger> CurrentLogger;

        /// <summary>
        /// Logs the exception with a message through the current provider's logger; nothing while no provider is set up.
        /// </summary>
        public static void Error(this Exception exception, string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            CurrentLogger?.Invoke()?.Error(exception, message, memberName, sourceFilePath, sourceLineNumber);
        }
    }
}

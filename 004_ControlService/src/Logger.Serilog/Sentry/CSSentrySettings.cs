namespace Logger.Serilog.Sentry
{
    /// <summary>
    /// ControlService's Sentry project; an empty DSN leaves Sentry disabled.
    /// </summary>
    public class CSSentrySettings
    {
        public string ConnectionString { get; set; } = string.Empty;
    }
}

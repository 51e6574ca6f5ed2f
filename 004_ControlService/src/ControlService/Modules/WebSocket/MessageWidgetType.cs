namespace ControlService.Modules.WebSocket;

/// <summary>
/// How the web UI shows a <see cref="Message"/>.
/// </summary>
public enum MessageWidgetType
{
    /// <summary>
    /// Numeric values follow declaration order (Error = 0 to Warning = 3), so reordering changes
    /// them wherever they are stored as numbers.
    /// </summary>
    Error,
    Info,
    Success,
    Warning
}

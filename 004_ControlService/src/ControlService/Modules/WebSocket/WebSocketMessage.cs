/*
 * Event payload that carries a typed body together with its string type tag.
 */
using System;

namespace ControlService.Modules.WebSocket;

public class WebSocketMessage<T> : EventArgs
{
    public T Body;
    public string Type;
}

/*
 * Pairs a widget type, stored as its enum member name, with display text.
 */
namespace ControlService.Modules.WebSocket;

public class Message
{
    public string WidgetType { get; set; }

    public string Text { get; set; }

    public Message(MessageWidgetType messageWidgetType, string text)
    {
        WidgetType = messageWidgetType.ToString();
        Text = text;
    }
}

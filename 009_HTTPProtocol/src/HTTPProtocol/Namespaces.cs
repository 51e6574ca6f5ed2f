// Namespaces that files of the control service import and take nothing from. A namespace is
// seen from another assembly only through a type in it, so each holds one empty internal class.
namespace HTTPProtocol.Configs { internal static class NamespaceMarker { } }
namespace HTTPProtocol.Models.Presets.Presets { internal static class NamespaceMarker { } }
namespace HTTPProtocol.Logs { internal static class NamespaceMarker { } }
namespace HTTPProtocol.Controllers { internal static class NamespaceMarker { } }
namespace HTTPProtocol.Models.Connector { internal static class NamespaceMarker { } }
namespace HTTPProtorol.Extensions { internal static class NamespaceMarker { } }

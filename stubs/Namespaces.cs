// Stand-ins for namespaces that game files import from outside code but take no member from.
namespace Value { internal static class NamespaceMarker { } }
namespace SampleProject { internal static class NamespaceMarker { } }
namespace Common.Networking { internal static class NamespaceMarker { } }
namespace GSPServ { internal static class NamespaceMarker { } }
namespace GSPServ.util { internal static class NamespaceMarker { } }

// Namespaces that the files import with `using` and that hold no type of their own yet; a namespace
// exists for the compiler only once something is declared in it.
namespace LEGO.AR.DeviceManagement
{
    internal static class NamespaceMarker { }
}

namespace LEGO.AR.Hub
{
    internal static class NamespaceMarker { }
}

namespace LEGO.AR.UX
{
    internal static class NamespaceMarker { }
}

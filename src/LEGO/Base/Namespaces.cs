// Namespaces that the files import with `using` and that hold no type of their own yet; a namespace
// exists for the compiler only once something is declared in it.
namespace Assets
{
    internal static class NamespaceMarker { }
}

namespace LEGO.Extensions
{
    internal static class NamespaceMarker { }
}

namespace LEGO.Core.Services
{
    internal static class NamespaceMarker { }
}

namespace LEGO.Base.Storage
{
    internal static class NamespaceMarker { }
}

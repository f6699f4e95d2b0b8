// Namespaces that the DBIX files import with `using` and that hold no type of their own yet; a
// namespace exists for the compiler only once something is declared in it.
namespace LEGO.DBIX.Strategy
{
    internal static class NamespaceMarker { }
}

namespace LEGO.STAR
{
    internal static class NamespaceMarker { }
}

namespace LEGO.STAR.Model
{
    internal static class NamespaceMarker { }
}

namespace LEGO.DBIX.Vuforia
{
    internal static class NamespaceMarker { }
}

namespace LEGO.DBIX.Vuforia.Markers
{
    internal static class NamespaceMarker { }
}

namespace LEGO.DBIX.Core.Data
{
    internal static class NamespaceMarker { }
}

namespace LEGO.DBIX.Tools
{
    internal static class NamespaceMarker { }
}

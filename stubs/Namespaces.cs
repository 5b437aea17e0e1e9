// Stands in for the Ramco VirtualWorks runtime: namespaces that the screen handlers import and
// use no type of. A namespace in a referenced assembly exists only through a type, so each
// holds one internal type.
namespace Ramco.VW.RT.Web.Data
{
    internal static class NamespaceMarker
    {
    }
}

namespace Ramco.VW.RT.Web.Services
{
    internal static class NamespaceMarker
    {
    }
}

namespace Ramco.VW.RT.Web.Misc
{
    internal static class NamespaceMarker
    {
    }
}

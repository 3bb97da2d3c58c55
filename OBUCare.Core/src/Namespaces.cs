// The web part imports these namespaces (with nothing from them in use). A namespace exists in
// OBUCare.Core.dll only through a type in it, so each holds this one internal marker type.
namespace OBUCare.Core.DataContext
{
    internal static class NamespaceMarker { }
}

namespace OBUCare.Core.BL.OrderObjs
{
    internal static class NamespaceMarker { }
}

namespace OBUCare.Core.Models.Extends
{
    internal static class NamespaceMarker { }
}

namespace OBUCare.Core.Interface
{
    internal static class NamespaceMarker { }
}

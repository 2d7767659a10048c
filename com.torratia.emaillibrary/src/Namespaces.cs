// The listener imports these namespaces of the library (emailService.cs, SecurityExtensionHandler.cs)
// but uses no type from them; each holds only a marker so that the imports resolve.
namespace com.torratia.emaillibrary.Logging
{
    internal static class NamespaceMarker { }
}

namespace com.torratia.emaillibrary.ActionResponses
{
    internal static class NamespaceMarker { }
}

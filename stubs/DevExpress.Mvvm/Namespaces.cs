// Stand-in for the DevExpress MVVM library (DevExpress.Mvvm; not served by any registry here):
// the program's files import these namespaces of the library but use nothing from them; one
// internal marker type per namespace lets those using directives compile.
namespace DevExpress.Mvvm.Native { internal static class NamespaceMarker { } }
namespace DevExpress.Mvvm.Xpf { internal static class NamespaceMarker { } }
namespace DevExpress.Mvvm.Internal { internal static class NamespaceMarker { } }
namespace DevExpress.Mvvm.CodeGenerators { internal static class NamespaceMarker { } }
namespace DevExpress.Mvvm.ModuleInjection { internal static class NamespaceMarker { } }
namespace DevExpress.Mvvm.Collections { internal static class NamespaceMarker { } }
namespace DevExpress.Mvvm.UI.Native { internal static class NamespaceMarker { } }
namespace DevExpress.Mvvm.UI.ModuleInjection { internal static class NamespaceMarker { } }

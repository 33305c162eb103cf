// Stand-in for DevExpress WPF Grid (not served by any registry here): namespaces the program imports
// (`using`) without naming any of their types; each holds only an internal marker so that it exists.
namespace DevExpress.Xpf.Grid.ConditionalFormattingDialog { internal static class NamespaceMarker { } }
namespace DevExpress.Xpf.Grid.Hierarchy { internal static class NamespaceMarker { } }
namespace DevExpress.Xpf.Grid.HitInfo { internal static class NamespaceMarker { } }
namespace DevExpress.Xpf.Grid.HitTest { internal static class NamespaceMarker { } }
namespace DevExpress.Xpf.Grid.Printing { internal static class NamespaceMarker { } }
namespace DevExpress.Xpf.Grid.Printing.Native { internal static class NamespaceMarker { } }
namespace DevExpress.Xpf.Grid.TreeList.Printing { internal static class NamespaceMarker { } }
namespace DevExpress.Xpf.Grid.ViewBehaviors { internal static class NamespaceMarker { } }

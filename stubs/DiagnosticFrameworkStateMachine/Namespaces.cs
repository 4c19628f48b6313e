// Stand-in for the DiagnosticFrameworkStateMachine library: its namespaces that callers name in using lines but take no type from.
namespace DiagnosticFrameworkStateMachine.ConnectionSM.ScannerConnectionSM { internal static class NamespaceMarker { } }
namespace DiagnosticFrameworkStateMachine.Core.Base { internal static class NamespaceMarker { } }
namespace DiagnosticFrameworkStateMachine.Core.States.Engineering { internal static class NamespaceMarker { } }
namespace DiagnosticFrameworkStateMachine.CustomMessaging { internal static class NamespaceMarker { } }
namespace DiagnosticFrameworkStateMachine.DiagnosticServices { internal static class NamespaceMarker { } }
namespace DiagnosticFrameworkStateMachine.Enums { internal static class NamespaceMarker { } }
namespace DiagnosticFrameworkStateMachine.Exceptions { internal static class NamespaceMarker { } }
namespace DiagnosticFrameworkStateMachine.Interface { internal static class NamespaceMarker { } }
namespace DiagnosticFrameworkStateMachine.Models { internal static class NamespaceMarker { } }
namespace DiagnosticFrameworkStateMachine.StateMachine.Tasks.UDS.Request { internal static class NamespaceMarker { } }
namespace DiagnosticFrameworkStateMachine.StateMachine.Tasks.UDS.Response { internal static class NamespaceMarker { } }
namespace DiagnosticFrameworkStateMachine.StateMachines { internal static class NamespaceMarker { } }
namespace DiagnosticFrameworkStateMachine.States { internal static class NamespaceMarker { } }

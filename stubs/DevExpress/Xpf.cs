// Stand-in for DevExpress WPF (DevExpress.Xpf.Grid, DevExpress.Xpf.Printing), which no registry serves: the one file that imports these namespaces (BMSServices' HistogramsViewModel.cs) calls none of their types, so each namespace holds only an empty class that makes the import resolve.
namespace DevExpress.Xpf.Grid
{
    /// <summary>The grid control of DevExpress; no member is called.</summary>
    public class GridControl
    {
    }
}

namespace DevExpress.Xpf.Printing
{
    /// <summary>The print helper of DevExpress; no member is called.</summary>
    public static class PrintHelper
    {
    }
}

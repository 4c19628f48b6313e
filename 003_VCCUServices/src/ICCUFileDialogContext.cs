/*
 * Extends IDialogContext with read-write settings (six strings, two booleans, a DialogFileMode and
 * a FileDialogType), so every implementer must supply both a getter and a setter for each.
 */
using Applications.Core;

namespace VCCUServices
{
    public interface ICCUFileDialogContext : IDialogContext
    {
        string V2G_20_Root { get; set; }
        string V2G_20_Sub1 { get; set; }
        string V2G_20_Sub2 { get; set; }
        string ZenvivanTest { get; set; }
        string Filter { get; set; }
        string InitialDirectory { get; set; }
        bool CheckFileExists { get; set; }
        bool CheckPathExists { get; set; }
        DialogFileMode FileMode { get; set; }
        FileDialogType FileDialogType { get; set; }
    }
}

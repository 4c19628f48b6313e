// Stand-in for the native session object of Torlalor.Utilities' native module, which is not here: the 24-byte block that NativeModule.ConstructSession fills.
using System.Runtime.InteropServices;

namespace Torlalor.Diagnostics
{
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    public unsafe struct Session
    {
        public uint Seed;
        public byte MajorVersion, MinorVersion, PatchVersion, BugFixVersion;
        public byte* ToolInstance;
        public byte ToolInstanceLength;
    }
}

// Stand-in for the native module of Torlalor.Utilities, which is not here: memory, the seed set and the seed/key session, with a key rule of its own (not the maker's).
using System;
using System.Runtime.InteropServices;
using Torlalor.Diagnostics;

public static unsafe class NativeModule
{
    static uint* _seedSet;
    static uint _seedSetLength;

    public static void* Allocate(uint size) => (void*)Marshal.AllocHGlobal((IntPtr)size);

    public static void* @new(uint size) => Allocate(size);

    public static void delete(void* ptr, uint size) => Marshal.FreeHGlobal((IntPtr)ptr);

    /// <summary>Takes over the seed set that the session keys are derived from.</summary>
    public static void AddDiagnosticSession(uint* seedSet, uint length)
    {
        _seedSet = seedSet;
        _seedSetLength = length;
    }

    public static Session* ConstructSession(Session* session, uint seed, byte major, byte minor, byte patch, byte bugFix, byte* toolInstance, byte toolInstanceLength)
    {
        *session = new Session { Seed = seed, MajorVersion = major, MinorVersion = minor, PatchVersion = patch, BugFixVersion = bugFix, ToolInstance = toolInstance, ToolInstanceLength = toolInstanceLength };
        return session;
    }

    public static void DestroySession(Session* session)
    {
        Marshal.FreeHGlobal((IntPtr)session->ToolInstance);
        session->ToolInstance = null;
    }

    /// <summary>Writes count key words: each mixes the seed, the tool's version and instance, and one word of the seed set.</summary>
    public static void GetSessionKey(Session* session, uint* key, uint count)
    {
        uint mix = session->Seed ^ (uint)(session->MajorVersion << 24 | session->MinorVersion << 16 | session->PatchVersion << 8 | session->BugFixVersion);
        for (int i = 0; i < session->ToolInstanceLength; i++)
            mix = (mix ^ session->ToolInstance[i]) * 16777619u;
        for (uint i = 0; i < count; i++)
        {
            mix = (mix << 7 | mix >> 25) * 2654435761u + i;
            key[i] = mix ^ (_seedSetLength == 0 ? 0u : _seedSet[i % _seedSetLength]);
        }
    }

    public static void __ExceptionPtrCopy(void* target, void* source) => *(IntPtr*)target = *(IntPtr*)source;

    public static void __ExceptionPtrDestroy(void* target) => *(IntPtr*)target = IntPtr.Zero;
}

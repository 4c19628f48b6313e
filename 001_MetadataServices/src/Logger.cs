using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Common
{
    public static class Logger
    {
        /// <summary>Name of the method that calls this one, for log messages.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GET_CURRENT_METHOD() => new StackFrame(1).GetMethod().Name;
    }
}

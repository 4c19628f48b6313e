/*
 * Internal class whose Initialize method and both constructors have empty bodies;
 * MethodImplOptions.NoInlining stops the JIT from inlining any of them, so each stays a distinct
 * call.
 */
namespace RuntimeSupport
{
    using System.Runtime.CompilerServices;

    internal class RuntimeHelper
    {
        private static bool isInitialized;
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Initialize()
        {
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public RuntimeHelper()
            : base()
        {
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        static RuntimeHelper()
        {
        }
    }
}

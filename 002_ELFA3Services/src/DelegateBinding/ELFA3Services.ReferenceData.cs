/*
 * Fills the static delegate fields of a type with delegates to methods found by metadata token in
 * the assembly's manifest module. The static constructor stores that module before BindDelegates
 * can run.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace DelegateBinding
{
    internal class DelegateResolver
    {
        internal static Module manifestModule;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void BindDelegates(int typemdt)
        {
            Type delegateType = manifestModule.ResolveType(33554432 + typemdt);
            foreach (var field in delegateType.GetFields())
            {
                // The field's own metadata token, offset by a fixed constant, names the target
                // method. The cast throws if the token resolves to a constructor.
                MethodInfo method = (MethodInfo)manifestModule.ResolveMethod(field.MetadataToken + 100663296);
                field.SetValue(null, Delegate.CreateDelegate(delegateType, method));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DelegateResolver()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static DelegateResolver()
        {
            manifestModule = typeof(DelegateResolver).Assembly.ManifestModule;
        }

        internal delegate void ObjectAction(object o);
    }
}

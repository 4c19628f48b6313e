/*
 * Binds the stored dynamic method to the given object, returning a delegate of the stored type
 * that passes that object as the method's first argument.
 */
using System;
using System.Reflection.Emit;

internal sealed class DelegateBinder
{
    private DynamicMethod _method;
    private Type _delegateType;

    public Delegate CreateBoundDelegate(object callingObject)
    {
      Delegate dynamicMethod = _method.CreateDelegate(_delegateType, callingObject);
      return dynamicMethod;
    }
}

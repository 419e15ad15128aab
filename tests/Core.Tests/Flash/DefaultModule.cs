using System;
using System.Reflection;

namespace Core.Tests.Flash
{
    /// <summary>
    /// Stands in for a module (made with DispatchProxy.Create&lt;ICoreModule, DefaultModule&gt;()):
    /// every call answers its type's default, so validation reports no module errors.
    /// </summary>
    public class DefaultModule : DispatchProxy
    {
        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            Type type = targetMethod.ReturnType;
            return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Reflection;

namespace Core.Tests.Trigger
{
    /// <summary>
    /// The caller's side of an interface: property getters read Values by property name (a
    /// Func&lt;object&gt; is called each time), setters store, other members return defaults.
    /// </summary>
    public class Fake : DispatchProxy
    {
        public Dictionary<string, object> Values = new Dictionary<string, object>();

        public static T Create<T>(Dictionary<string, object> values) where T : class
        {
            var proxy = DispatchProxy.Create<T, Fake>();
            ((Fake)(object)proxy).Values = values;
            return proxy;
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            var name = method.Name.StartsWith("get_") ? method.Name.Substring(4) : method.Name;
            if (method.Name.StartsWith("set_"))
            {
                Values[method.Name.Substring(4)] = args[0];
                return null;
            }
            var parameters = method.GetParameters();
            for (var i = 0; i < parameters.Length; i++)
            {
                var type = parameters[i].ParameterType.GetElementType();
                if (parameters[i].IsOut && type.IsValueType)
                    args[i] = Activator.CreateInstance(type);
            }
            object value;
            if (Values.TryGetValue(name, out value))
                return value is Func<object> ? ((Func<object>)value)() : value;
            return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
        }
    }
}

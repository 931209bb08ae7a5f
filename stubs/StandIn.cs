// Part of the Visual Studio stand-in (not Visual Studio): hands the plain stand-in classes to the
// add-in under the EnvDTE and VSLangProj interfaces.
using System;
using Castle.DynamicProxy;

namespace AopHost
{
    class StandIn : IInterceptor
    {
        static readonly ProxyGenerator generator = new ProxyGenerator();
        readonly object target;

        StandIn(object target)
        {
            this.target = target;
        }

        public static T Wrap<T>(object target, params Type[] more)
        {
            return (T)Wrap(typeof(T), target, more);
        }

        static object Wrap(Type type, object target, params Type[] more)
        {
            if (target == null || !type.IsInterface || type.IsInstanceOfType(target))
                return target;
            return generator.CreateInterfaceProxyWithoutTarget(type, more, new StandIn(target));
        }

        // Each call goes to the stand-in's member of the same name (get_X, add_X alike), and a
        // returned stand-in is wrapped for the declared interface.
        public void Intercept(IInvocation invocation)
        {
            object result = target.GetType().GetMethod(invocation.Method.Name).Invoke(target, invocation.Arguments);
            invocation.ReturnValue = Wrap(invocation.Method.ReturnType, result);
        }
    }
}

/*
 * Wraps a reflected method and its target object so that an aspect can read both, along with the
 * method name.
 */
using System.Reflection;

namespace AspectLib
{
    public sealed class JoinPoint
    {
        MethodInfo thisMethod;
        object thisObject;
        public string Name;

        public JoinPoint(MethodBase method, object target)
        {
            // For a constructor or any other non-MethodInfo method, this field is null, but Name
            // is still set from the method.
            thisMethod = method as MethodInfo;
            thisObject = target;
            Name = method.Name;
        }

        public MethodInfo GetCurrentMethod() => thisMethod;

        public object GetCurrentObject() => thisObject;

        public void Proceed() { }
    }
}

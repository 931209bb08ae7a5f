using System.Reflection;

namespace AspectLib
{
    /// <summary>
    /// Sealed, so advice code uses interception points as given and cannot subclass them.
    /// </summary>
    public sealed class JoinPoint
    {
        MethodInfo thisMethod;
        public string Name;

        public JoinPoint(MethodBase method)
        {
            thisMethod = method as MethodInfo;
            Name = method.Name;
        }

        public MethodInfo GetCurrentMethod() => thisMethod;

        public object GetCurrentObject() => this;

        public void Proceed() { }
    }
}

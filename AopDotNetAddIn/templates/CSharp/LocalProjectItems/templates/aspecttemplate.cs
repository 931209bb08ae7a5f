/*
 * Starting code for a new aspect, whose Before advice prints the join point's name.
 */
using System;

namespace %NAMESPACE%
{
    public class %CLASS% : AspectLib.Aspect
    {
        public void Before()
        {
            Console.WriteLine("Before " + currentJoinPoint.Name);
        }
    }
}

/*
 * Sample aspect whose Before and After advices print the join point's method and the object.
 */
using System;

namespace Shop
{
    public class LogAspect : AspectLib.Aspect
    {
        public void Before()
        {
            Console.WriteLine("before " + currentJoinPoint.Name);
        }

        public void After()
        {
            Console.WriteLine("after " + currentJoinPoint.GetCurrentMethod().Name + " of " + currentJoinPoint.GetCurrentObject());
        }
    }
}

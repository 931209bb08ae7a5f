/*
 * Abstract base that holds the current JoinPoint in a public field.
 */
namespace AspectLib
{
    public abstract class Aspect
    {
        public JoinPoint currentJoinPoint;

        public Aspect() { }
    }
}

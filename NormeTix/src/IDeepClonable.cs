/*
 * Both clone methods return the interface type, so callers must cast back to the concrete type.
 */
namespace NormeTix
{
    public interface IDeepClonable
    {
        IDeepClonable ShallowClone();
        IDeepClonable DeepClone();
    }
}

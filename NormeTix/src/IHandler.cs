/*
 * Declares a pair of parameterless void methods, AddHandler and RemoveHandler, for implementers to
 * supply.
 */
namespace NormeTix
{
    public interface IHandler
    {
        void AddHandler();
        void RemoveHandler();
    }
}

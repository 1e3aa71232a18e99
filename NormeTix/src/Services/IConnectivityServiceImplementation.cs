/*
 * Supplies the current connectivity type synchronously.
 */
using NormeTix.ViewLogic.Enumerations;

namespace NormeTix.Services
{
    public interface IConnectivityServiceImplementation
    {
        ConnectivityType GetConnectivityType();
    }
}

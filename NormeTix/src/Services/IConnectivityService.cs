/*
 * Reports asynchronously whether the internet is available, and gives the current connectivity
 * type.
 */
using System.Threading.Tasks;
using NormeTix.ViewLogic.Enumerations;

namespace NormeTix.Services
{
    public interface IConnectivityService
    {
        Task<bool> IsInternetAvailable();
        ConnectivityType GetConnectivityType();
    }
}

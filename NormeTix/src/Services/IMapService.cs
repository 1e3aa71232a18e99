/*
 * Async contract for navigating to a latitude and longitude given as doubles.
 */
using System.Threading.Tasks;

namespace NormeTix.Services
{
    public interface IMapService
    {
        Task NavigateToCoordinate(double latitude, double longitude);
    }
}

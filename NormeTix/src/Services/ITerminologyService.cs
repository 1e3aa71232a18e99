/*
 * Pairs an async per-company load with a synchronous lookup by string key.
 */
using System.Threading.Tasks;

namespace NormeTix.Services
{
    public interface ITerminologyService
    {
        Task LoadTerminology(int companyID);
        string GetTerminology(string key);
    }
}

/*
 * Async contract that takes phone, reason and info strings and returns a bool.
 */
using System.Threading.Tasks;

namespace NormeTix.Services
{
    public interface ISupportService
    {
        Task<bool> CopyAndSendDatabase(string phone, string reason, string info);
    }
}

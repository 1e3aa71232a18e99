/*
 * Async job creation with optional parameters that default to null, plus a synchronous
 * stop-recording call.
 */
using System.Threading.Tasks;
using NormeTix.LocalModels;
using NormeTix.Services;

namespace NormeTix.Services
{
    public interface IQuickJobService
    {
        Task<ICreateJobResult> CreateJob(ICreateJobParameters parameters = null);
        void StopRecording();
    }
}

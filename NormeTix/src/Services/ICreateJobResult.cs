/*
 * Outcome of job creation: the job, a success flag and an error message.
 */
using NormeTix.Models;

namespace NormeTix.Services
{
    public interface ICreateJobResult
    {
        Job Job { get; set; }
        bool Success { get; set; }
        string ErrorMessage { get; set; }
    }
}

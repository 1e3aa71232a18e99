/*
 * Initialises button handling, optionally scanning, and counts or forgets known buttons.
 */
namespace NormeTix.Services
{
    public interface IFlicService
    {
        bool Initialise(bool scanForButtons = true);
        void StopScanning();
        int? KnownButtonCount { get; }
        bool ForgetAllButtons();
    }
}

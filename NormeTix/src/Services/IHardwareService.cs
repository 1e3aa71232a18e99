/*
 * Screen-wake contract built around a token: one call obtains it, and the keep-on and allow-off
 * calls both take it. Camera availability and total RAM are read-only.
 */
using NormeTix.Models;

namespace NormeTix.Services
{
    public interface IHardwareService
    {
        ScreenOnToken GetScreenOnToken();
        void KeepScreenOn(ScreenOnToken token);
        void AllowScreenOff(ScreenOnToken token);
        bool CameraAvailable { get; }
        long TotalRam { get; }
    }
}

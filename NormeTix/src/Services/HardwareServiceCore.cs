/*
 * Counts requests to keep the device screen on. Each caller gets a token from GetScreenOnToken,
 * registers it with KeepScreenOn and releases it with AllowScreenOff; the screen may turn off only
 * once no tokens remain. A lock guards the token list, while the display flag is changed on the
 * main thread. Errors are logged as critical and never thrown.
 */
using NormeTix.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;

namespace NormeTix.Services
{
    public class HardwareServiceCore
    {
        private readonly ILogService _logService;
        private readonly object _screenOnLocker = new object();
        private readonly List<ScreenOnToken> _screenTokens = new List<ScreenOnToken>();

        public HardwareServiceCore(ILogService logService)
        {
            _logService = logService;
        }

        public ScreenOnToken GetScreenOnToken()
        {
            return new ScreenOnToken();
        }

        public void KeepScreenOn(ScreenOnToken token)
        {
            try
            {
                lock (_screenOnLocker)
                {
                    // A token already registered is ignored, so registering twice needs only one
                    // release.
                    if (_screenTokens.Contains(token))
                        return;
                    _screenTokens.Add(token);

                    // The flag is set again for every new token, not only the first; it is posted
                    // to the main thread, so it takes effect after this call returns.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            DeviceDisplay.KeepScreenOn = true;
                        }
                        catch (Exception ex)
                        {
                            _logService.AddLog(LogLevel.Critical, nameof(HardwareServiceCore), "", ex);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                _logService.AddLog(LogLevel.Critical, nameof(HardwareServiceCore), "", ex);
            }
        }

        public void AllowScreenOff(ScreenOnToken token)
        {
            try
            {
                lock (_screenOnLocker)
                {
                    // Releasing an unknown token does nothing to the list, but the flag is still
                    // cleared if the list is empty. For example, with tokens A and B registered,
                    // releasing A keeps the screen on and releasing B allows it to turn off.
                    _screenTokens.Remove(token);
                    if (!_screenTokens.Any())
                    {

                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                DeviceDisplay.KeepScreenOn = false;
                            }
                            catch (Exception ex)
                            {
                                _logService.AddLog(LogLevel.Critical, nameof(HardwareServiceCore), "", ex);
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                _logService.AddLog(LogLevel.Critical, nameof(HardwareServiceCore), "", ex);
            }
        }
    }
}

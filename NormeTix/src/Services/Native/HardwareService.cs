/*
 * Keeps the iOS screen awake while at least one named token is held. KeepScreenOn adds a token to
 * a shared list and disables the idle timer when the list was empty before, and AllowScreenOff
 * removes the token with the same TokenName and re-enables the idle timer once the list is empty.
 * Holders must therefore release with the same name they used to acquire. The UIKit property is
 * set on the main run loop, and any exception is logged as critical instead of being thrown to the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NormeTix.Models;
using NormeTix.Services;
using Foundation;

using UIKit;

namespace NormeTix.Services.Native
{
    public class HardwareService : IHardwareService
    {

        /// <summary>
        /// Active tokens. A name already in the list is not added again, so a single release clears
        /// that name however many times it was acquired.
        /// </summary>
        private List<ScreenOnToken> _screenOnTokens;
        private readonly ILogService _logService;
        private readonly IFullSyncService _fullSyncService;

        public HardwareService(ILogService logService, IFullSyncService fullSyncService)
        {
            _screenOnTokens = new List<ScreenOnToken>();
            _logService = logService;
            _fullSyncService = fullSyncService;
        }
        public void KeepScreenOn(ScreenOnToken token)
        {
            try
            {
                var addToken = token;
                if (addToken == null)
                {
                    addToken = new ScreenOnToken(Guid.NewGuid().ToString());
                }
                // Read before adding, so the idle timer is only switched off when the list goes
                // from empty to non-empty.
                var idleDisabled = _screenOnTokens.Count > 0;

                if (!_screenOnTokens.Any(t => t.TokenName == addToken.TokenName))
                {
                    _screenOnTokens.Add(addToken);
                }

                if (!idleDisabled)
                {
                    NSRunLoop.Main.BeginInvokeOnMainThread(() =>
                    {
                        UIApplication.SharedApplication.IdleTimerDisabled = true;
                    });


                }
            }
            catch (Exception ex)
            {
                _logService.AddServerAndLocalLog(
                    LogLevel.Critical,
                    "HardwareService.KeepScreenOn",
                    "Failed to keep screen on",
                    ex,
                    _fullSyncService.LastUsedHost,
                    false);

            }


        }

        public void AllowScreenOff(ScreenOnToken token)
        {
            try
            {
                if (token == null) return;
                var removeToken = _screenOnTokens.FirstOrDefault(t => t.TokenName == token.TokenName);
                if (removeToken != null)
                {
                    _screenOnTokens.Remove(removeToken);
                }
                // The screen may sleep only when no holder remains; for example, with two tokens
                // held, releasing one keeps the screen on.
                var allowOff = _screenOnTokens.Count == 0;
                if (allowOff)
                {
                    NSRunLoop.Main.BeginInvokeOnMainThread(() =>
                    {
                        UIApplication.SharedApplication.IdleTimerDisabled = false;
                    });

                }
            }
            catch (Exception ex)
            {
                _logService.AddServerAndLocalLog(
                    LogLevel.Critical,
                    "HardwareService.AllowScreenOff",
                    "Failed to allow screen off",
                    ex,
                    _fullSyncService.LastUsedHost,
                    false);

            }
        }
    }
}

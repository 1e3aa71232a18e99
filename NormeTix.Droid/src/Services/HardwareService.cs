/*
 * Supplies Android hardware facts and hands screen-on token handling to the shared base class
 * through explicit interface members.
 */
using Android.App;
using NormeTix.Models;
using NormeTix.Services;

namespace NormeTix.Droid.Services
{
    public class HardwareService : HardwareServiceCore, IHardwareService
    {
        public HardwareService(ILogService logService) : base(logService)
        {
        }

        /// <summary>
        /// True only when the package manager reports some camera; a missing context or package
        /// manager gives false.
        /// </summary>
        public bool CameraAvailable => Application.Context?.PackageManager?.HasSystemFeature("android.hardware.camera.any") == true;
        /// <summary>
        /// This is the largest heap the app's runtime may use, not the device's physical RAM.
        /// </summary>
        public long TotalRam => Java.Lang.Runtime.GetRuntime().MaxMemory();

        ScreenOnToken IHardwareService.GetScreenOnToken()
        {
            return base.GetScreenOnToken();
        }

        void IHardwareService.KeepScreenOn(ScreenOnToken token)
        {
            base.KeepScreenOn(token);
        }

        void IHardwareService.AllowScreenOff(ScreenOnToken token)
        {
            base.AllowScreenOff(token);
        }
    }
}

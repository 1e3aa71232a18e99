// Stand-in for MvvmCross's location watcher: the device feeds it positions with SendLocation, which
// reach the app while it is started.
using System;

namespace MvvmCross.Plugin.Location
{
    public class MvxLocationWatcher : IMvxLocationWatcher
    {
        private Action<MvxGeoLocation> _success;

        public bool Started => _success != null;

        public void Start(MvxLocationOptions options, Action<MvxGeoLocation> success, Action<MvxLocationError> error)
        {
            _success = success;
        }

        public void Stop() => _success = null;

        public void SendLocation(MvxGeoLocation location) => _success?.Invoke(location);
    }
}

// Stand-in for MvvmCross's location watcher interface.
using System;

namespace MvvmCross.Plugin.Location
{
    public interface IMvxLocationWatcher
    {
        void Start(MvxLocationOptions options, Action<MvxGeoLocation> success, Action<MvxLocationError> error);
        void Stop();
        bool Started { get; }
    }
}

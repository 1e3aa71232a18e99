// Stand-in for Plugin.CurrentActivity: its shared instance.
namespace Plugin.CurrentActivity
{
    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        private class CurrentActivityImplementation : ICurrentActivity
        {
            /// <summary>
            /// In this stub, Activity stays null until code sets it, unlike Plugin.CurrentActivity,
            /// whose Init tracks the current activity through lifecycle callbacks.
            /// </summary>
            public Android.App.Activity Activity { get; set; }
        }
    }
}

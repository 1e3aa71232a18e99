// Stand-in for MvvmCross's static entry point to the IoC container.
using MvvmCross.IoC;

namespace MvvmCross
{
    public static class Mvx
    {
        public static IMvxIoCProvider IoCProvider => MvxIoCProvider.Initialize();

        public static T IoCConstruct<T>() where T : class => IoCProvider.IoCConstruct<T>();
    }
}

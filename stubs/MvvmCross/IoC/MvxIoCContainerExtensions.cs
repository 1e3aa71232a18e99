// Stand-in for MvvmCross's IoC registration helpers.
using System;

namespace MvvmCross.IoC
{
    public static class MvxIoCContainerExtensions
    {
        public static void LazyConstructAndRegisterSingleton<TInterface, TType>(this IMvxIoCProvider ioc)
            where TInterface : class where TType : class, TInterface =>
            ioc.RegisterSingleton<TInterface>(() => ioc.IoCConstruct<TType>());

        public static void LazyConstructAndRegisterSingleton(this IMvxIoCProvider ioc, Type type, Func<object> constructor) =>
            ioc.RegisterSingleton(type, constructor);

        public static void ConstructAndRegisterSingleton<TInterface, TType>(this IMvxIoCProvider ioc)
            where TInterface : class where TType : class, TInterface =>
            ioc.RegisterSingleton<TInterface>(ioc.IoCConstruct<TType>());
    }
}

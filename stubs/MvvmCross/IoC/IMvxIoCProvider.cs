// Stand-in for MvvmCross's IoC container interface, with the members the app calls.
using System;

namespace MvvmCross.IoC
{
    public interface IMvxIoCProvider
    {
        bool CanResolve(Type type);
        T Resolve<T>() where T : class;
        object Resolve(Type type);
        bool TryResolve<T>(out T resolved) where T : class;
        bool TryResolve(Type type, out object resolved);
        void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom;
        void RegisterType(Type tFrom, Type tTo);
        void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class;
        void RegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class;
        void RegisterSingleton(Type tInterface, Func<object> constructor);
        T IoCConstruct<T>() where T : class;
        object IoCConstruct(Type type);
    }
}

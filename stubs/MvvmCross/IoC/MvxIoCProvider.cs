// Stand-in for MvvmCross's IoC container: types (open generics too), singletons built now or on first
// resolve, and constructor injection through the longest constructor whose parameters all resolve.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using MvvmCross.Base;

namespace MvvmCross.IoC
{
    public class MvxIoCProvider : MvxSingleton<IMvxIoCProvider>, IMvxIoCProvider
    {
        private readonly ConcurrentDictionary<Type, Func<object>> _resolvers = new ConcurrentDictionary<Type, Func<object>>();
        private readonly ConcurrentDictionary<Type, Type> _openGenerics = new ConcurrentDictionary<Type, Type>();

        /// <summary>
        /// Returns the current container, building one if there is none. Building a new
        /// MvxIoCProvider replaces the current one.
        /// </summary>
        public static IMvxIoCProvider Initialize() => Instance ?? new MvxIoCProvider();

        public bool CanResolve(Type type) =>
            _resolvers.ContainsKey(type) || type.IsGenericType && _openGenerics.ContainsKey(type.GetGenericTypeDefinition());

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        /// <summary>
        /// A failed resolve throws InvalidOperationException in this stub, unlike MvvmCross, which
        /// throws its own MvxIoCResolveException.
        /// </summary>
        public object Resolve(Type type) =>
            TryResolve(type, out var resolved) ? resolved : throw new InvalidOperationException($"Failed to resolve type {type.FullName}");

        public bool TryResolve<T>(out T resolved) where T : class
        {
            var found = TryResolve(typeof(T), out var value);
            resolved = (T)value;
            return found;
        }

        public bool TryResolve(Type type, out object resolved)
        {
            resolved = null;
            if (_resolvers.TryGetValue(type, out var resolver))
                resolved = resolver();
            else if (type.IsGenericType && _openGenerics.TryGetValue(type.GetGenericTypeDefinition(), out var open))
                resolved = IoCConstruct(open.MakeGenericType(type.GetGenericArguments()));
            else
                return false;
            return true;
        }

        public void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom => RegisterType(typeof(TFrom), typeof(TTo));

        public void RegisterType(Type tFrom, Type tTo)
        {
            if (tFrom.IsGenericTypeDefinition)
                _openGenerics[tFrom] = tTo;
            else
                _resolvers[tFrom] = () => IoCConstruct(tTo);
        }

        public void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class => _resolvers[typeof(TInterface)] = () => instance;

        public void RegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class => RegisterSingleton(typeof(TInterface), constructor);

        public void RegisterSingleton(Type tInterface, Func<object> constructor)
        {
            // Built on first resolve, under a lock so two threads get the same instance; a
            // constructor that throws is tried again on the next resolve.
            object instance = null;
            var gate = new object();
            _resolvers[tInterface] = () => { lock (gate) return instance ??= constructor(); };
        }

        public T IoCConstruct<T>() where T : class => (T)IoCConstruct(typeof(T));

        public object IoCConstruct(Type type)
        {
            foreach (var constructor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                var parameters = constructor.GetParameters();
                if (parameters.All(p => CanResolve(p.ParameterType) || p.HasDefaultValue))
                {
                    var arguments = parameters.Select(p => CanResolve(p.ParameterType) ? Resolve(p.ParameterType) : p.DefaultValue).ToArray();
                    return constructor.Invoke(BindingFlags.DoNotWrapExceptions, null, arguments, null);
                }
            }
            // This is also InvalidOperationException here, where MvvmCross throws
            // MvxIoCResolveException when no constructor can be used.
            throw new InvalidOperationException($"Failed to construct {type.FullName}: no constructor has only resolvable parameters");
        }
    }
}

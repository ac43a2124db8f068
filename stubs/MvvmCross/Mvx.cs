// Stand-in for MvvmCross 6.1 (MvvmCross.Mvx, the IoC facade), written from this repository's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross.Exceptions;

namespace MvvmCross
{
    public static class Mvx
    {
        // One entry per registered type: a singleton (instance set), a lazy singleton (built once on first resolve)
        // or a type (built on every resolve). A later registration replaces the earlier one.
        private sealed class Entry
        {
            public Func<object> Factory;
            public bool IsSingleton;
            public object Instance;

            public object Get()
            {
                if (!IsSingleton)
                    return Factory();
                lock (this)
                {
                    if (Instance == null)
                        Instance = Factory();
                    return Instance;
                }
            }
        }

        private static readonly object Sync = new object();
        private static readonly Dictionary<Type, Entry> Entries = new Dictionary<Type, Entry>();
        private static readonly Dictionary<Type, List<Action<object>>> Callbacks = new Dictionary<Type, List<Action<object>>>();

        public static TService Resolve<TService>() where TService : class
        {
            return (TService)Resolve(typeof(TService));
        }

        public static bool TryResolve<TService>(out TService service) where TService : class
        {
            var found = TryResolve(typeof(TService), out var instance);
            service = (TService)instance;
            return found;
        }

        public static void RegisterSingleton<TInterface>(TInterface service) where TInterface : class
        {
            Register(typeof(TInterface), new Entry { IsSingleton = true, Instance = service });
        }

        public static void RegisterType<TInterface>(Func<TInterface> constructor) where TInterface : class
        {
            Register(typeof(TInterface), new Entry { Factory = constructor });
        }

        public static void RegisterType<TInterface, TType>() where TInterface : class where TType : class, TInterface
        {
            Register(typeof(TInterface), new Entry { Factory = () => IoCConstruct(typeof(TType)) });
        }

        public static void LazyConstructAndRegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class
        {
            Register(typeof(TInterface), new Entry { IsSingleton = true, Factory = constructor });
        }

        public static void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
        {
            Register(typeof(TInterface), new Entry { IsSingleton = true, Factory = () => IoCConstruct(typeof(TType)) });
        }

        public static T IoCConstruct<T>() where T : class
        {
            return (T)IoCConstruct(typeof(T));
        }

        // Builds the type (registered or not) through its first public constructor, each parameter resolved
        // from the container; an unresolvable optional parameter takes its default value.
        public static object IoCConstruct(Type type)
        {
            var constructor = type.GetConstructors().FirstOrDefault()
                ?? throw new MvxIoCResolveException($"Failed to construct {type.Name}: no public constructor");
            var arguments = constructor.GetParameters().Select(p =>
            {
                if (TryResolve(p.ParameterType, out var value))
                    return value;
                if (p.HasDefaultValue)
                    return p.DefaultValue;
                throw new MvxIoCResolveException($"Failed to resolve parameter {p.Name} of type {p.ParameterType.Name} when creating {type.FullName}");
            }).ToArray();
            return constructor.Invoke(BindingFlags.DoNotWrapExceptions, null, arguments, null);
        }

        // Runs now when T is registered, else once T gets registered.
        public static void CallbackWhenRegistered<T>(Action<T> action) where T : class
        {
            lock (Sync)
            {
                if (!Entries.ContainsKey(typeof(T)))
                {
                    if (!Callbacks.TryGetValue(typeof(T), out var list))
                        Callbacks[typeof(T)] = list = new List<Action<object>>();
                    list.Add(service => action((T)service));
                    return;
                }
            }
            action(Resolve<T>());
        }

        private static object Resolve(Type type)
        {
            if (!TryResolve(type, out var instance))
                throw new MvxIoCResolveException($"Failed to resolve type {type.FullName}");
            return instance;
        }

        private static bool TryResolve(Type type, out object instance)
        {
            Entry entry;
            lock (Sync)
            {
                if (!Entries.TryGetValue(type, out entry))
                {
                    instance = null;
                    return false;
                }
            }
            instance = entry.Get();
            return true;
        }

        private static void Register(Type type, Entry entry)
        {
            List<Action<object>> waiting;
            lock (Sync)
            {
                Entries[type] = entry;
                if (Callbacks.TryGetValue(type, out waiting))
                    Callbacks.Remove(type);
            }
            if (waiting == null)
                return;
            var service = Resolve(type);
            foreach (var callback in waiting)
                callback(service);
        }
    }
}

// Stand-in for MvvmCross (core): the IoC container behind Mvx.IoCProvider.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using MvvmCross.Exceptions;
using MvvmCross.IoC;

namespace MvvmCross
{
    public static class Mvx
    {
        /// <summary>
        /// Here the provider is a settable property that already holds a container before any setup
        /// runs; in MvvmCross it is read-only and exists only once setup has created the container.
        /// </summary>
        public static IMvxIoCProvider IoCProvider { get; set; } = new MvxIoCContainer();
    }
}

namespace MvvmCross.Exceptions
{
    public class MvxIoCResolveException : Exception
    {
        public MvxIoCResolveException(string message) : base(message) { }
    }
}

namespace MvvmCross.IoC
{
    public interface IMvxIoCProvider
    {
        void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class;
        void RegisterSingleton<TInterface>(Func<TInterface> theConstructor) where TInterface : class;
        void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface;
        void RegisterType<TInterface, TType>() where TInterface : class where TType : class, TInterface;
        bool CanResolve<T>() where T : class;
        bool CanResolve(Type type);
        T Resolve<T>() where T : class;
        object Resolve(Type type);
        bool TryResolve<T>(out T resolved) where T : class;
        bool TryResolve(Type type, out object resolved);
        T IoCConstruct<T>() where T : class;
        object IoCConstruct(Type type);
    }

    public class MvxIoCContainer : IMvxIoCProvider
    {
        private readonly Dictionary<Type, Func<object>> _resolvers = new Dictionary<Type, Func<object>>();

        private void Register(Type type, Func<object> resolver)
        {
            lock (_resolvers)
                _resolvers[type] = resolver;
        }

        public void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class
            => Register(typeof(TInterface), () => theObject);

        public void RegisterSingleton<TInterface>(Func<TInterface> theConstructor) where TInterface : class
        {
            var lazy = new Lazy<object>(() => theConstructor());
            Register(typeof(TInterface), () => lazy.Value);
        }

        public void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
        {
            var lazy = new Lazy<object>(() => IoCConstruct(typeof(TType)));
            Register(typeof(TInterface), () => lazy.Value);
        }

        public void RegisterType<TInterface, TType>() where TInterface : class where TType : class, TInterface
            => Register(typeof(TInterface), () => IoCConstruct(typeof(TType)));

        public bool CanResolve<T>() where T : class => CanResolve(typeof(T));

        public bool CanResolve(Type type)
        {
            lock (_resolvers)
                return _resolvers.ContainsKey(type);
        }

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        public object Resolve(Type type)
        {
            if (!TryResolve(type, out var resolved))
                throw new MvxIoCResolveException("Failed to resolve type " + type.FullName);
            return resolved;
        }

        public bool TryResolve<T>(out T resolved) where T : class
        {
            var found = TryResolve(typeof(T), out var value);
            resolved = (T)value;
            return found;
        }

        public bool TryResolve(Type type, out object resolved)
        {
            Func<object> resolver;
            lock (_resolvers)
                _resolvers.TryGetValue(type, out resolver);
            resolved = resolver?.Invoke();
            return resolver != null;
        }

        public T IoCConstruct<T>() where T : class => (T)IoCConstruct(typeof(T));

        // Constructor injection: the public constructor with the most parameters, each one resolved.
        public object IoCConstruct(Type type)
        {
            var constructor = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public)
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault();
            if (constructor == null)
                throw new MvxIoCResolveException("No public constructor on " + type.FullName);

            var arguments = constructor.GetParameters().Select(p =>
            {
                if (TryResolve(p.ParameterType, out var value))
                    return value;
                if (p.IsOptional)
                    return p.DefaultValue;
                throw new MvxIoCResolveException("Failed to resolve parameter " + p.Name + " of type "
                    + p.ParameterType.Name + " for " + type.FullName);
            }).ToArray();
            try
            {
                return constructor.Invoke(arguments);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}

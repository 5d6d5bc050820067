// Stand-in for XLabs.Ioc: a container of registrations by type and the process-wide resolver.
using System;
using System.Collections.Generic;

namespace XLabs.Ioc
{
    public interface IResolver
    {
        T Resolve<T>() where T : class;
    }

    public interface IDependencyContainer
    {
        IDependencyContainer Register<T>(T instance) where T : class;

        IDependencyContainer Register<T>(Func<IResolver, T> func) where T : class;

        IDependencyContainer Register<T, TImpl>() where T : class where TImpl : class, T, new();

        IResolver GetResolver();
    }

    /// <summary>
    /// Each registration is a way to get the object: the instance given, the factory called on
    /// every resolve, or a new TImpl on every resolve.
    /// </summary>
    public class SimpleContainer : IDependencyContainer, IResolver
    {
        readonly Dictionary<Type, Func<IResolver, object>> registrations = new Dictionary<Type, Func<IResolver, object>>();

        public IDependencyContainer Register<T>(T instance) where T : class
        {
            registrations[typeof(T)] = r => instance;
            return this;
        }

        public IDependencyContainer Register<T>(Func<IResolver, T> func) where T : class
        {
            registrations[typeof(T)] = r => func(r);
            return this;
        }

        public IDependencyContainer Register<T, TImpl>() where T : class where TImpl : class, T, new()
        {
            registrations[typeof(T)] = r => new TImpl();
            return this;
        }

        public IResolver GetResolver()
        {
            return this;
        }

        public T Resolve<T>() where T : class
        {
            Func<IResolver, object> get;
            return registrations.TryGetValue(typeof(T), out get) ? (T)get(this) : null;
        }
    }

    public static class Resolver
    {
        static IResolver resolver;

        public static bool IsSet
        {
            get { return resolver != null; }
        }

        public static void SetResolver(IResolver value)
        {
            resolver = value;
        }

        public static T Resolve<T>() where T : class
        {
            if (resolver == null)
            {
                throw new InvalidOperationException("Resolver not set");
            }
            return resolver.Resolve<T>();
        }
    }
}

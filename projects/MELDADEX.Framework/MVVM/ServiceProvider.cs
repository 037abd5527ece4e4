/*
 * A process-wide service locator reached through Instance. It keeps three maps: ready instances,
 * types to build once and cache, and types to build fresh on every request. GetService checks them
 * in that order and builds an unregistered type directly. Building uses the type's single public
 * constructor and resolves each parameter recursively through GetService.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MELDADEX.Framework.MVVM
{
    public sealed class ServiceProvider : IServiceProvider
    {
        private static ServiceProvider instance;

        /// <summary>
        /// Holds ready instances, and lazy singletons are added here on first request.
        /// </summary>
        private Dictionary<Type, object> singleton;
        private Dictionary<Type, Type> lazySingleton;
        private Dictionary<Type, Type> servicesType;

        private ServiceProvider()
        {
            this.singleton = new Dictionary<Type, object>();
            this.lazySingleton = new Dictionary<Type, Type>();
            this.servicesType = new Dictionary<Type, Type>();
        }

        public static ServiceProvider Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ServiceProvider();
                }

                return instance;
            }
        }

        public void RegisterSingleton<T>(T service)
        {
            this.RegisterSingleton(typeof(T), service);
        }

        public void RegisterSingleton(Type type, object service)
        {
            // Registration is first-wins: a second registration for the same type is ignored, so
            // UnRegisterService must run first to change it.
            if (!this.singleton.ContainsKey(type))
            {
                this.singleton.Add(type, service);
            }
        }

        /// <summary>
        /// Only the implementation type is stored; the first GetService builds it and caches the
        /// instance in singleton.
        /// </summary>
        public void RegisterSingleton<T, TImplement>() where TImplement : class, T
        {
            if (!this.lazySingleton.ContainsKey(typeof(T)))
            {
                this.lazySingleton.Add(typeof(T), typeof(TImplement));
            }
        }

        public void RegisterScoped<T, TImplement>() where TImplement : class, T
        {
            if (!this.servicesType.ContainsKey(typeof(T)))
            {
                this.servicesType.Add(typeof(T), typeof(TImplement));
            }
        }

        public void UnregisterService<T>()
        {
            this.UnRegisterService(typeof(T));
        }

        public void UnRegisterService(Type type)
        {
            if (this.singleton.ContainsKey(type))
            {
                this.singleton.Remove(type);
            }

            if (this.lazySingleton.ContainsKey(type))
            {
                this.lazySingleton.Remove(type);
            }

            if (this.servicesType.ContainsKey(type))
            {
                this.servicesType.Remove(type);
            }
        }

        public T GetService<T>()
        {
            return (T)this.GetService(typeof(T));
        }

        public object GetService(Type type)
        {
            if (this.singleton.ContainsKey(type))
            {
                return this.singleton[type];
            }
            else if (this.lazySingleton.ContainsKey(type))
            {
                // After this, later calls take the first branch, and the lazySingleton entry is no
                // longer reached.
                var service = this.CreateInstance(this.lazySingleton[type]);
                this.singleton.Add(type, service);
                return service;
            }
            else if (this.servicesType.ContainsKey(type))
            {
                return this.CreateInstance(this.servicesType[type]);
            }

            // An unregistered type is not rejected but built directly, so a concrete class with
            // resolvable constructor parameters works without registration.
            return this.CreateInstance(type);
        }

        public bool IsRegistered<T>()
        {
            return this.IsRegistered(typeof(T));
        }

        public bool IsRegistered(Type serviceType)
        {
            return this.singleton.ContainsKey(serviceType) || this.lazySingleton.ContainsKey(serviceType) || this.servicesType.ContainsKey(serviceType);
        }

        private object CreateInstance(Type type)
        {
            // Single throws InvalidOperationException unless the type has exactly one public
            // constructor, and interfaces and abstract types have none.
            var constr = type.GetConstructors().Single();
            var instance = constr.Invoke(constr.GetParameters().Select(parameter => this.GetService(parameter.ParameterType)).ToArray());
            return instance;
        }
    }
}

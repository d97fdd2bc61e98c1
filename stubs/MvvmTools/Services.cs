// Stand-in for the MVVM toolkit's services: a type-keyed service registry.
using System;
using System.Collections.Generic;

namespace Seldavex.MvvmTools.Services
{
    public static class SeldavexServiceProvider
    {
        private static readonly Dictionary<Type, object> m_services = new Dictionary<Type, object>();

        public static T Register<T>(T instance)
        {
            lock (m_services)
            {
                m_services[typeof(T)] = instance;
            }
            return instance;
        }

        /// <summary>The instance registered for T, or default when there is none.</summary>
        public static T Resolve<T>()
        {
            lock (m_services)
            {
                return m_services.TryGetValue(typeof(T), out object instance) ? (T)instance : default;
            }
        }
    }
}

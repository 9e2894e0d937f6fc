// Replacement of GalaSoft.MvvmLight.Ioc (not served by any registry): a container that is CommonServiceLocator's
// IServiceLocator; one instance per type and key, made on first use through the [PreferredConstructor] (or the only) constructor.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CommonServiceLocator;

namespace GalaSoft.MvvmLight.Ioc
{
    [AttributeUsage(AttributeTargets.Constructor)]
    public sealed class PreferredConstructorAttribute : Attribute
    {
    }

    public class SimpleIoc : ServiceLocatorImplBase
    {
        private readonly Dictionary<Type, Func<object>> _Factories = new Dictionary<Type, Func<object>>();
        private readonly Dictionary<(Type, string), object> _Instances = new Dictionary<(Type, string), object>();

        public static SimpleIoc Default { get; } = new SimpleIoc();

        public void Register<TInterface, TClass>() where TClass : class, TInterface
        {
            // Registering an interface again replaces its factory here, whereas MvvmLight's
            // SimpleIoc throws InvalidOperationException for an interface already mapped to
            // another class.
            lock (_Factories) { _Factories[typeof(TInterface)] = () => Create(typeof(TClass)); }
        }

        public void Register<TClass>() where TClass : class
        {
            Register<TClass, TClass>();
        }

        public void Register<TClass>(Func<TClass> factory) where TClass : class
        {
            lock (_Factories) { _Factories[typeof(TClass)] = factory; }
        }

        public bool IsRegistered<T>() => _Factories.ContainsKey(typeof(T));

        public void Reset()
        {
            lock (_Factories)
            {
                _Factories.Clear();
                _Instances.Clear();
            }
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            Func<object> factory;
            lock (_Factories)
            {
                if (_Instances.TryGetValue((serviceType, key ?? string.Empty), out var instance))
                {
                    return instance;
                }
                if (!_Factories.TryGetValue(serviceType, out factory))
                {
                    throw new ActivationException("Type not registered: " + serviceType.FullName);
                }
            }
            var created = factory();
            lock (_Factories)
            {
                if (_Instances.TryGetValue((serviceType, key ?? string.Empty), out var existing))
                {
                    return existing;
                }
                _Instances[(serviceType, key ?? string.Empty)] = created;
            }
            return created;
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            lock (_Factories)
            {
                return _Instances.Where(i => i.Key.Item1 == serviceType).Select(i => i.Value).ToList();
            }
        }

        private object Create(Type type)
        {
            var constructors = type.GetConstructors();
            // With no [PreferredConstructor], this takes the constructor with the fewest
            // parameters, where MvvmLight throws ActivationException if a class has several
            // constructors and none is marked.
            var constructor = constructors.FirstOrDefault(c => c.GetCustomAttribute<PreferredConstructorAttribute>() != null)
                ?? constructors.OrderBy(c => c.GetParameters().Length).First();
            var arguments = constructor.GetParameters().Select(p => DoGetInstance(p.ParameterType, null)).ToArray();
            return constructor.Invoke(arguments);
        }
    }
}

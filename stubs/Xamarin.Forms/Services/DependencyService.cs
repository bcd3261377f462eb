// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): DependencyService, where the start registers the platform's services.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms
{
	public enum DependencyFetchTarget
	{
		GlobalInstance,
	}

	public static class DependencyService
	{
		static readonly object gate = new object();
		static readonly List<(Type Service, Type Implementation)> registrations = new List<(Type, Type)>();
		static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

		public static void Register<T>() where T : class => Register(typeof(T), typeof(T));

		public static void Register<T, TImpl>() where T : class where TImpl : class, T => Register(typeof(T), typeof(TImpl));

		public static void RegisterSingleton<T>(T instance) where T : class
		{
			lock (gate)
			{
				registrations.Add((typeof(T), instance.GetType()));
				instances[typeof(T)] = instance;
			}
		}

		public static T Get<T>(DependencyFetchTarget fetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
		{
			lock (gate)
			{
				if (fetchTarget == DependencyFetchTarget.GlobalInstance && instances.TryGetValue(typeof(T), out object existing))
					return (T)existing;
				var registration = registrations.LastOrDefault(r => r.Service == typeof(T));
				if (registration.Implementation == null)
					registration = registrations.LastOrDefault(r => typeof(T).IsAssignableFrom(r.Implementation));
				if (registration.Implementation == null)
					return null;
				if (fetchTarget == DependencyFetchTarget.GlobalInstance && instances.TryGetValue(registration.Implementation, out existing))
				{
					instances[typeof(T)] = existing;
					return (T)existing;
				}
				var instance = (T)Activator.CreateInstance(registration.Implementation);
				if (fetchTarget == DependencyFetchTarget.GlobalInstance)
				{
					instances[typeof(T)] = instance;
					instances[registration.Implementation] = instance;
				}
				return instance;
			}
		}

		static void Register(Type service, Type implementation)
		{
			lock (gate)
			{
				registrations.Add((service, implementation));
				instances.Remove(service);
			}
		}
	}
}

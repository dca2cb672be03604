/*
 * Holds one lazily created registry of services keyed by type, prefilled with the shared messages
 * service and a new side-load service.
 */
using System.Collections.Generic;

namespace OMN2.Services
{
	public class ServiceLocator
	{
		private readonly IDictionary<object, object> _services;
		private static ServiceLocator _serviceLocator;

		private ServiceLocator ()
		{
			_services = new Dictionary<object, object> ();
			_services.Add (typeof(MessagesService), MessagesService.GetInstance ());
			_services.Add (typeof(SideLoadService), new SideLoadService ());
		}

		public static ServiceLocator Instance
		{
			get
			{
				return _serviceLocator ?? (_serviceLocator = new ServiceLocator ());   
			}
		}

		public T GetService<T>()
		{
			try
			{
				object objOut;
				// A missing key leaves objOut null, so an unregistered reference type comes back
				// as null.
				_services.TryGetValue(typeof(T), out objOut);
                return (T)objOut;
			}
            catch (KeyNotFoundException)
			{
				throw new System.ApplicationException("The requested service is not registered");
			}
		}

		public void AddService(object key, object value)
		{
			// The first value for a key wins. GetService looks up typeof(T), so only Type keys are
			// found.
			if (!_services.ContainsKey(key))
			{
				_services.Add(key, value);
			}
		}
	}
}

using SourceCode.Sync.Extensions;
using SourceCode.Sync.Interfaces;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Sync.Properties;

namespace SourceCode.Sync
{
    /// <summary />
    public class DependencyResolver : IDependencyResolver
    {
        /// <summary>
        /// Keyed by the generic type argument given to Add, not the runtime type of the instance,
        /// so a service must be fetched with the same T it was registered under.
        /// </summary>
        private readonly Dictionary<System.Type, object> _dependencies = new Dictionary<System.Type, object>();

        /// <summary>
        /// Adds the service to the resolver
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dependency"></param>
        public void Add<T>(T dependency)
            => _dependencies.Add(typeof(T), dependency);

        /// <summary>
        /// Attempts to get the service from the resolver.
        /// </summary>
        /// <typeparam name="T">The type to get.</typeparam>
        /// <returns></returns>
        public T Get<T>()
        {
            // The key is a Type, a reference type, so a default pair with a null key means nothing
            // was registered for T.
            var pair = _dependencies.FirstOrDefault(o => o.Key == typeof(T));
            if (pair.Key == null)
            {
                // Unregistered types are an error here; use TryGet when absence is expected.
                throw new KeyNotFoundException(string.Format(Resources.error_TypeNotRegistered, typeof(T).ToString()));
            }

            // Hands back the stored value as is, so a null registered under T comes back as null
            // rather than throwing.
            return (T)pair.Value;
        }

        /// <summary>
        /// Attempts to get the service from the resolver. Does no throw an exception if not found. The value returned will be NULL if not found.
        /// </summary>
        /// <typeparam name="T">The type to get.</typeparam>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool TryGet<T>(out object value)
        {
            var pair = _dependencies.FirstOrDefault(o => o.Key == typeof(T));
            if (pair.Key == null)
            {
                value = null;
                return false;
            }

            // The cast to T runs before boxing back into object, so a stored value that is not a T
            // throws here instead of returning false.
            value = (T)pair.Value;
            return true;

        }

        /// <summary>
        /// Attempts to get the serivce from the resolver. Does no throw an exception if not found. The value will resolve to NULL if the service is not found.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool TryGet<T>(out T value)
        {
            var pair = _dependencies.FirstOrDefault(o => o.Key == typeof(T));
            if (pair.Key == null)
            {
                value = default(T);
                return false;
            }

            // Unlike the object overload, this goes through TryConvert, so a stored value of
            // another type may be converted or throw NotSupportedException.
            value = pair.Value.TryConvert<T>();
            return true;
        }
    }
}

/*
 * Runs caller-supplied work against a context bound to this store while a Dac for the CategoryDB
 * name is open, and disposes the Dac once the work returns or throws.
 */
using System;
using SourceCode.Data;

namespace SourceCode.Categories.Runtime.Store
{
    public class CategoriesStore : ICategoriesStore
    {
        internal Hosting.Server.Interfaces.ICachedIdentity Identity { get; set; }

        private Dac CreateDac()
        {
            return new Dac("CategoryDB");
        }

        public T Execute<T>(Func<ICategoriesStoreContext, T> action)
        {
            var p = default(T);

            // The Dac is never passed to the context; it is only held open while the action runs.
            using (CreateDac())
            {
                var context = new CategoriesStoreContext(this);

                // ReSharper disable once RedundantTypeArgumentsOfMethod
                p = action.Invoke(context);
            }

            return p;
        }

        /// <summary>
        /// Follows exactly the same steps as Execute, creating a real Dac and invoking the action
        /// once.
        /// </summary>
        public T Simulate<T>(Func<ICategoriesStoreContext, T> action)
        {
            var p = default(T);

            using (CreateDac())
            {
                var context = new CategoriesStoreContext(this);

                // ReSharper disable once RedundantTypeArgumentsOfMethod
                p = action.Invoke(context);
            }

            return p;
        }
    }
}

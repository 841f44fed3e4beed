using System;
using System.Data.SqlClient;

namespace SourceCode.Categories.Runtime.Store
{
    /// <summary>
    /// Category Store.
    /// </summary>
    public interface ICategoriesStore
    {
        /// <summary>
        /// Executes the specified action.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <returns>The result.</returns>
        T Execute<T>(Func<ICategoriesStoreContext, T> action);

        /// <summary>
        /// Simulates the specified action.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <returns>The result.</returns>
        T Simulate<T>(Func<ICategoriesStoreContext, T> action);
    }
}

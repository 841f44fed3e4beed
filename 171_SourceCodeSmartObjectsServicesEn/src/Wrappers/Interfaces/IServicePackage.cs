using System.Collections.Generic;
using System.Data;

namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Wrappers.Interfaces
{
    /// <summary>
    /// IServicePackage interface.
    /// </summary>
    public interface IServicePackage
    {
        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether the service is successfully  completed  (used for writing services).
        /// </summary>
        bool IsSuccessful { get; set; }

        /// <summary>
        /// Gets or sets the page number.
        /// </summary>
        int PageNumber { get; set; }

        /// <summary>
        /// Gets or sets the page size.
        /// </summary>
        int PageSize { get; set; }

        /// <summary>
        /// Gets or sets the order by.
        /// </summary>
        Dictionary<string, string> OrderBy { get; set; }

        /// <summary>
        /// Gets or sets the service messages.
        /// </summary>
        IServiceMessages ServiceMessages { get; set; }

        /// <summary>
        /// Gets or sets the result table.
        /// </summary>
        DataTable ResultTable { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Gets result table.
        /// </summary>
        /// <returns>The <see cref="DataTable"/>.</returns>
        DataTable GetResultTable();

        /// <summary>
        /// Updates package from source.
        /// </summary>
        /// <param name="servicePackageWrapper">The service package wrapper.</param>
        void Update(IServicePackage servicePackageWrapper);

        #endregion
    }
}

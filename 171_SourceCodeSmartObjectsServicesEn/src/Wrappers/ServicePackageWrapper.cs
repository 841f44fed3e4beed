namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Wrappers
{
    using System.Collections.Generic;
    using System.Data;
    using Interfaces;
    using ServiceSDK.Objects;

    /// <summary>
    /// Service Package Wrapper.
    /// </summary>
    /// <seealso cref="IServicePackage" />
    internal sealed class ServicePackageWrapper : IServicePackage
    {
        /// <summary>
        /// The service package.
        /// </summary>
        private readonly ServicePackage _servicePackage;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServicePackageWrapper"/> class.
        /// </summary>
        /// <param name="servicePackage">The service package.</param>
        public ServicePackageWrapper(ServicePackage servicePackage)
        {
            _servicePackage = servicePackage;
            // A null package is tolerated here so a messages wrapper always exists; other members
            // still need a non null package.
            this.ServiceMessages = new ServiceMessagesWrapper(_servicePackage?.ServiceMessages);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ServicePackageWrapper"/> is successful.
        /// </summary>
        /// <value>
        ///   <c>true</c> if successful; otherwise, <c>false</c>.
        /// </value>
        public bool IsSuccessful
        {
            get => _servicePackage.IsSuccessful;
            set => _servicePackage.IsSuccessful = value;
        }

        /// <summary>
        /// Gets or sets the <see cref="IServiceMessages"/> to be sent back to the CALRELIO runtime.
        /// </summary>
        /// <value>
        /// The service messages.
        /// </value>
        public IServiceMessages ServiceMessages { get; set; }

        /// <summary>
        /// Gets or sets the result table.
        /// </summary>
        /// <value>
        /// The result table.
        /// </value>
        public DataTable ResultTable
        {
            get => _servicePackage.ResultTable;
            set => _servicePackage.ResultTable = value;
        }

        /// <summary>
        /// Gets or sets the page number.
        /// </summary>
        /// <value>
        /// The page number.
        /// </value>
        public int PageNumber
        {
            get => _servicePackage.PageNumber;
            set => _servicePackage.PageNumber = value;
        }

        /// <summary>
        /// Gets or sets the size of the page.
        /// </summary>
        /// <value>
        /// The size of the page.
        /// </value>
        public int PageSize
        {
            get => this._servicePackage.PageSize;
            set => this._servicePackage.PageSize = value;
        }

        /// <summary>
        /// Gets or sets the order by.
        /// </summary>
        /// <value>
        /// The order by.
        /// </value>
        public Dictionary<string, string> OrderBy
        {
            get => _servicePackage.OrderBy;
            set => _servicePackage.OrderBy = value;
        }

        /// <summary>
        /// Gets the table containing the results.
        /// </summary>
        public DataTable GetResultTable() => _servicePackage.GetResultTable();

        /// <summary>
        /// Updates the specified service package wrapper.
        /// </summary>
        /// <param name="servicePackageWrapper">The service package wrapper.</param>
        public void Update(IServicePackage servicePackageWrapper)
        {
            // A null result leaves this package unchanged, including its success flag.
            if (servicePackageWrapper == null)
            {
                return;
            }

            _servicePackage.ResultTable = servicePackageWrapper.ResultTable;
            // Messages are merged, not replaced, so earlier messages on this package remain.
            this.ServiceMessages.Merge(servicePackageWrapper.ServiceMessages);
            // The success flag is copied last, after results and messages, from the returned
            // package.
            _servicePackage.IsSuccessful = servicePackageWrapper.IsSuccessful;
        }
    }
}

using Microsoft.VisualStudio.Data;
using Microsoft.VisualStudio.Shell;

namespace SourceCode.SmartObjects.VisualStudio.DataSourceProvider
{
    /// <summary>
    /// Supports retrieving view information to display in Server Explorer.
    /// For example, we use this class to return a list of properties
    /// from a smart object for each column (property) within a table
    /// </summary>
    /// <devremarks>Derives from DataViewSupport, this class can be modified to add extra functionality to the provider.
    /// It's suitable to add extra support methods and hook into IVsDataColumnsXXX classes for display purposes.</devremarks>
    internal class SODataViewSupport : DataViewSupport
    {
        #region Constructor


        /// <summary>
        /// Initializes a new instance of the <see cref="SODataViewSupport"/> class.
        /// </summary>
        public SODataViewSupport()
            : base("SourceCode.SmartObjects.VisualStudio.DataSourceProvider.SODataViewSupport", typeof(SODataViewSupport).Assembly)
        {
        }


        #endregion
    }
}

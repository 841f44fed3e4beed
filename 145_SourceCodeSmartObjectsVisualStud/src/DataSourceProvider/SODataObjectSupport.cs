using Microsoft.VisualStudio.Data;
using SourceCode.Data.SmartObjectsClient;

namespace SourceCode.SmartObjects.VisualStudio.DataSourceProvider
{
    /// <summary>
    /// Support class for data objects.
    /// This class supports the IVsDataObjects created for the provider.
    /// </summary>
    /// <devremarks>Derives from DataObjectSupport, this class can be modified to add extra functionality to the provider.
    /// It's suitable to add extra support methods and hook into the IVsDataObjects that are used for displaying objects in the end user connection dialog UI.</devremarks>
    internal class SODataObjectSupport : DataObjectSupport
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SODataObjectSupport"/> class.
        /// </summary>
        public SODataObjectSupport()
            : base("SourceCode.SmartObjects.VisualStudio.DataSourceProvider.SODataObjectSupport", typeof(SODataObjectSupport).Assembly)
        {
        }
    }
}

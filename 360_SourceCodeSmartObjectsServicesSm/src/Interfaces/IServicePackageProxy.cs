using System;
using System.Collections.Generic;
using System.Data;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.SmartBox.Interfaces
{
    /// <summary>
    /// Paging can be set either through PageNumber and PageSize or through StartRecord and
    /// MaxRecords.
    /// </summary>
    interface IServicePackageProxy
    {
        /// <summary>
        /// The result of the executed service package
        /// </summary>
        DataTable ResultTable { get; set; }
        /// <summary>
        /// Boolean that identifies is the exdecution of the package was sucessful
        /// </summary>
        bool IsSuccessful { get; set; }

        /// <summary>
        /// The services messages
        /// </summary>
        ServiceMessages ServiceMessages { get; set; }

        /// <summary>
        /// If the service package needs a database connection and a valid connection has been provided, should it fallback to
        /// self to do the execution
        /// </summary>
        bool AllowFallbackToSelf { get; set; }

        /// <summary>
        /// The inputtable if any
        /// </summary>
        DataTable BulkInputTable { get; set; }

        /// <summary>
        /// Identifies if the servicepackge / executor has a bulk input table
        /// </summary>
        bool HasBulkInputTable { get; }

        /// <summary>
        /// The index of the current page
        /// </summary>
        int PageNumber { get; set; }

        /// <summary>
        /// The size to cap each page at
        /// </summary>
        int PageSize { get; set; }

        /// <summary>
        /// The record to start at
        /// </summary>
        int StartRecord { get; set; }

        /// <summary>
        /// Max amounts of records
        /// </summary>
        int MaxRecords { get; set; }

        /// <summary>
        /// The sort expression
        /// </summary>
        Dictionary<string, string> OrderBy { get; set; }


        /// <summary>
        /// Should the number of total records be included
        /// </summary>
        bool IncludeTotalRecordCount { get; set; }

        /// <summary>
        /// Returns the table produced by the executed package; ResultTable exposes the same result
        /// as a settable property.
        /// </summary>
        DataTable GetResultTable();

        /// <summary>
        /// Once a bulk input table is set, ClearInputTable should be called when it is no longer
        /// used so that it is disposed.
        /// </summary>
        void SetBulkInputTable(DataTable value);


        /// <summary>
        /// Should be called once the bulk input table are no longer used. This is to provide management of the object and the correct dispose is called. 
        /// </summary>
        void ClearInputTable();
    }
}

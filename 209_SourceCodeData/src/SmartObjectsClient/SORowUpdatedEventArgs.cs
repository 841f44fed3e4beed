/*
 * Event data after a row is updated; the sealed type adds nothing to RowUpdatedEventArgs, so
 * handlers read the standard base members.
 */
using System.Data;
using System.Data.Common;

namespace SourceCode.Data.SmartObjectsClient
{
    /// <summary>
    /// Provides data for the <see cref="SODataAdapter.RowUpdated"/> event.
    /// </summary>
    public sealed class SORowUpdatedEventArgs : RowUpdatedEventArgs
    {
        /// <summary>
        /// All four arguments pass unchanged to the base class, which stores them.
        /// </summary>
        public SORowUpdatedEventArgs(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
            : base(dataRow, command, statementType, tableMapping)
        {
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using SourceCode.Data;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Services.SmartBox.Management;

namespace SourceCode.SmartObjects.Runtime.SmartBox.DataAccess
{
    /// <summary>
    /// Helper class to decompose <see cref="RowAccess"/> into a DbArray (SQL implementation) type.
    /// </summary>
    internal class PolicyUserAccessListDbArray : DbArrayValue
    {
        private readonly IEnumerable<RowAccess> _rowAccesses;
        private const string SubType_Str = "[Smartbox].[UserAccessListType]";

        /// <summary>
        /// The sequence is stored without copying, so later changes to it show up in the next
        /// enumeration.
        /// </summary>
        public PolicyUserAccessListDbArray(IEnumerable<RowAccess> rowAccesses)
        {
            if (rowAccesses == null)
            {
                throw new ArgumentNullException("rowAccesses");
            }

            _rowAccesses = rowAccesses;
        }

        /// <summary>
        ///  Implement a Clr array by returning an enumerator over a data array
        /// </summary>
        /// <returns>A <see cref="T:System.Data.SqlDbType.Structured" /> object implementing <see cref="T:IEnumerator" /> over each array element.</returns>
        public override IEnumerator<object[]> GetEnumerator()
        {
            // Rows are materialized on every enumeration, so the source sequence is re-read each
            // time the parameter is consumed.
            var rows = new List<object[]>();

            foreach (var rowAccess in _rowAccesses)
            {
                IdentityType identityType;

                // The TryParse result is ignored, so an unknown or null GroupType yields the
                // enum's zero value instead of an exception.
                Enum.TryParse(rowAccess.GroupType, out identityType);

                rows.Add(new object[]
                    {
                        rowAccess.Identifier,
                        identityType
                    }
                );
            }

            return rows.GetEnumerator();
        }

        protected override DataTable GetRepresentativeTable()
        {
            // Column order must match the order of values added to each row: FQN first, then
            // IdentityType.
            return new DataTable { Columns = { { "FQN", typeof (string) } , { "IdentityType", typeof (int) } } };
        }

        protected override string SubType
        {
            get { return SubType_Str; }
        }
    }
}

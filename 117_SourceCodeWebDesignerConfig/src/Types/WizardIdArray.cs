/*
 * Presents a sequence of Guids to the DbArrayValue base as one-column rows, in the column DataId,
 * of the database type named by SubType.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SourceCode.Data;

namespace SourceCode.WebDesigner.Config.Types
{
    public sealed class WizardIdArray : DbArrayValue
    {
        private readonly IEnumerable<Guid> _values;

        protected override string SubType => "[Designer].[WizardIdArray]";

        public WizardIdArray(IEnumerable<Guid> values)
        {
            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            // Only the reference is kept, so the sequence is enumerated afresh each time
            // GetEnumerator runs and reflects any later changes to it.
            _values = values;
        }

        protected override DataTable GetRepresentativeTable()
        {
            return new DataTable(SubType)
            {
                Columns = { { "DataId", typeof(Guid) } }
            };
        }

        public override IEnumerator<object[]> GetEnumerator()
        {
            // The same array is reused for every row, so each row must be read before the
            // enumerator advances.
            var results = new object[1];

            foreach (var value in _values)
            {
                results[0] = value;
                yield return results;
            }
        }
    }
}

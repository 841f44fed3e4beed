/*
 * Feeds a sequence of Guids to the database as the single-column ID table type named by SubType,
 * one row per Guid.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;

using SourceCode.Data;

namespace SourceCode.Authorization.Service
{
	public class IdsCollection : DbArrayValue
	{
		readonly IEnumerable<Guid> _values;

		public IdsCollection(IEnumerable<Guid> values)
		{
			_values = values;
		}

		protected override string SubType
		{
			get { return "[Authorization].[IDsTable]"; }
		}

		public override IEnumerator<object[]> GetEnumerator()
		{
			// Every row is this same one-element array, rewritten as the enumeration advances.
			var values = new object[1];

			return _values.Select(x =>
					{
						values[0] = x;
						return values;
					}).GetEnumerator();
		}

		protected override DataTable GetRepresentativeTable()
		{
			var result = new DataTable();

			// If adding the column throws, the table is disposed before the exception is rethrown,
			// so no half-built table is returned.
			try
			{
				result.Columns.Add("ID", typeof (Guid));
			}
			catch
			{
				result.Dispose();
				throw;
			}

			return result;
		}
	}
}

/*
 * Presents a string sequence as a database array value of the category NVarCharArray type, with
 * one Value column per row.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SourceCode.Data;

namespace SourceCode.Runtime.Services.Categories
{
	public class NVarcharArray : DbArrayValue
	{
		private readonly IEnumerable<string> _values;

		protected override string SubType => "[Category].[NVarCharArray]";

		public NVarcharArray(IEnumerable<string> values)
		{
			_values = values;
		}

		protected override DataTable GetRepresentativeTable()
		{
			return new DataTable { Columns = { { "Value", typeof(string) } } };
		}

		public override IEnumerator<object[]> GetEnumerator()
		{
			// One buffer is reused for every row and only slot 0 is set, so a caller must copy a
			// row before advancing.
			var values = new object[4];

			return _values.Select(x =>
			{
				values[0] = x;
				return values;
			}).GetEnumerator();
		}
	}
}

/*
 * Turns a sequence of identity references into rows for the database table type named by SubType.
 * Each reference becomes one row holding its FQN, its type cast to short and its display name, in
 * the column order of GetRepresentativeTable.
 */
using SourceCode.Authorization.Interfaces;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SourceCode.Data;

namespace SourceCode.Authorization.Service
{
	/// <summary>
	/// Represents a IdentityReferenceArrayValue object.
	/// </summary>
	internal sealed class IdentityReferenceArrayValue : DbArrayValue
	{
		readonly IEnumerable<IIdentityReference> _identityReferences;

		protected override string SubType
		{
			get
			{
				return "[Authorization].[IdentityReferencesTable]";
			}
		}

		public IdentityReferenceArrayValue(IEnumerable<IIdentityReference> identityReferences)
		{
			_identityReferences = identityReferences;
		}

		protected override DataTable GetRepresentativeTable()
		{
			return new DataTable
			{
				Columns = 
				{
					{ "FQN", typeof(string) },
					{ "Type", typeof(short) },
					{ "DisplayName", typeof(string) }
				}
			};
		}

		public override IEnumerator<object[]> GetEnumerator()
		{
			// A null sequence gives an empty enumeration rather than an exception.
			if (_identityReferences == null)
				return Enumerable.Empty<object[]>().GetEnumerator();
			// One array is reused for every row and overwritten on each step, so a consumer must
			// read a row before advancing.
			var values = new object[3];
			return (_identityReferences.Select(x => 
			{
				values[0] = x.FullyQualifiedName.FQN;
				values[1] = (short)x.Type;
				values[2] = x.DisplayName;
				return values;
			})).GetEnumerator();
		}
	}
}

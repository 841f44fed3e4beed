/*
 * Feeds name and class ID pairs to the NameClassTable database type. Each name is replaced by a
 * SHA-256 hash of its lowercase UTF-16 bytes, so names that differ only in case match on the hash
 * column.
 */
using System;
using System.Data;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;
using System.Linq;

using SourceCode.Data;

namespace SourceCode.Authorization.Service
{
	public class NameIdCollection : DbArrayValue
	{
		readonly IEnumerable<Tuple<string, Guid>> _values;
		/// <summary>
		/// One hasher is shared by every instance, so calls to ComputeHash are serialized with a
		/// lock on it.
		/// </summary>
		static SHA256Managed _sha = new SHA256Managed();

		public NameIdCollection(IEnumerable<Tuple<string, Guid>> values)
		{
			_values = values;
		}

		protected override string SubType
		{
			get { return "[Authorization].[NameClassTable]"; }
		}

		public override IEnumerator<object[]> GetEnumerator()
		{
			// A single two-element array is reused for every row, so each row must be read before
			// the enumerator moves on.
			var values = new object[2];

			return _values.Select(x =>
					{
						// Lowercasing first makes "Admin" and "admin" produce the same 32-byte
						// hash.
						var bytes = Encoding.Unicode.GetBytes(x.Item1.ToLowerInvariant());
						// Buffer the computed hash
						lock (NameIdCollection._sha)
							values[0] = (object) NameIdCollection._sha.ComputeHash(bytes);
						values[1] = x.Item2;
						return values;
					}).GetEnumerator();
		}

		protected override DataTable GetRepresentativeTable()
		{
			var result = new DataTable();

			try
			{
				result.Columns.Add("Hash", typeof (byte[]));
				result.Columns.Add("ClassID", typeof (Guid));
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

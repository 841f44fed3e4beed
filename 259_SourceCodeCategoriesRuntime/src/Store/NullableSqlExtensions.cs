/*
 * Helpers for SQL Server commands: they map nullable values to Sql types and back, and pass int,
 * string and CategoryData sequences as table-valued parameters. Each AddStructured overload
 * materializes its input and then streams rows from one reused SqlDataRecord.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Globalization;
using System.Linq;
using Microsoft.SqlServer.Server;

namespace SourceCode.Categories.Runtime.Store
{
	static class NullableSqlExtensions
	{
		/// <summary>
		/// A null int becomes SqlInt32.Null, so the parameter is sent as a database NULL.
		/// </summary>
		public static SqlInt32 ToSqlInt32(this int? value)
		{
			if (value.HasValue)
				return new SqlInt32(value.Value);
			else
				return SqlInt32.Null;
		}

		/// <summary>
		/// Returns defaultValue for a null reference, DBNull.Value or any INullable whose IsNull is
		/// true. Otherwise it returns getValue's result. For example, SqlInt32.Null.Convert(-1, v
		/// =&gt; v.Value) returns -1.
		/// </summary>
		public static TResult Convert<TInput, TResult>(this TInput nullable, TResult defaultValue, Func<TInput, TResult> getValue)
		{
			if (nullable is null)
				return defaultValue;

			if (object.ReferenceEquals(nullable, DBNull.Value))
				return defaultValue;

			if (nullable is INullable nul && nul.IsNull)
				return defaultValue;

			return getValue(nullable);
		}

		public static SqlParameter AddStructured(this SqlParameterCollection param, string name, IEnumerable<int> values)
		{
			// Materializing first means that Any() and the later row streaming do not run a lazy
			// source twice.
			values = values.ToArray();

			// SqlClient rejects an empty SqlDataRecord sequence, so an empty input is passed as
			// null instead of zero rows.
			var sqlParam = param.AddWithValue(name, values.Any() ? IntArray(values) : null);
			sqlParam.SqlDbType = SqlDbType.Structured;
			sqlParam.TypeName = "[Category].[IntArray]";

			return sqlParam;
		}

		public static SqlParameter AddStructured(this SqlParameterCollection param, string name, IEnumerable<CategoryData> values)
		{
			values = values.ToArray();

			var sqlParam = param.AddWithValue(name, values.Any() ? DataArray(values) : null);
			sqlParam.SqlDbType = SqlDbType.Structured;
			sqlParam.TypeName = "[Category].[DataArray]";

			return sqlParam;
		}

		public static SqlParameter AddStructured(this SqlParameterCollection param, string name, IEnumerable<string> values)
		{
			values = values.ToArray();

			var sqlParam = param.AddWithValue(name, values.Any() ? NVarCharArray(values) : null);
			sqlParam.SqlDbType = SqlDbType.Structured;
			sqlParam.TypeName = "[Category].[NVarCharArray]";

			return sqlParam;
		}

		static IEnumerable<SqlDataRecord> IntArray(IEnumerable<int> ids)
		{
			// A single record is overwritten and yielded for every id. Each row must be consumed
			// before the next MoveNext, which is how SqlClient streams table-valued parameters.
			var record = new SqlDataRecord(
				new SqlMetaData("Value", SqlDbType.Int)
			);

			foreach (var id in ids)
			{
				record.SetInt32(0, id);
				yield return record;
			}
		}

		static IEnumerable<SqlDataRecord> DataArray(IEnumerable<CategoryData> datas)
		{
			var record = new SqlDataRecord(
				new SqlMetaData("CategoryId", SqlDbType.Int),
				new SqlMetaData("DataType", SqlDbType.NVarChar, 255),
				new SqlMetaData("ObjectName", SqlDbType.NVarChar, 450),
				new SqlMetaData("Data", SqlDbType.NVarChar, 250)
			);

			foreach (var data in datas)
			{
				if (data.Category is null)
					record.SetSqlInt32(0, SqlInt32.Null);
				else
					record.SetInt32(0, data.Category.Id);

				record.SetSqlString(1, data.DataType is null ? SqlString.Null : new SqlString(data.DataType));

				// Name is cut to the 450-character ObjectName column, so a 500-character name
				// keeps its first 450 characters.
				if (data.Name is null)
					record.SetSqlString(2, SqlString.Null);
				else if (data.Name.Length > 450)
					record.SetSqlString(2, new SqlString(data.Name.Substring(0, 450)));
				else
					record.SetSqlString(2, new SqlString(data.Name));

				record.SetString(3, System.Convert.ToString(data.Data, CultureInfo.InvariantCulture));

				yield return record;
			}
		}

		static IEnumerable<SqlDataRecord> NVarCharArray(IEnumerable<string> values)
		{
			var record = new SqlDataRecord(
				new SqlMetaData("Value", SqlDbType.NVarChar, -1)
			);

			foreach (var value in values)
			{
				record.SetString(0, value);
				yield return record;
			}
		}
	}
}

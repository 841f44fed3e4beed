/*
 * Carries the query, sort order and return columns for direct execution; all three are set
 * together in one call and read through getters.
 */
using System;

namespace SourceCode.SmartObjects.ServiceBroker
{
	/// <summary>
	/// Contains Direct execution Parameters
	/// </summary>
	internal class DirectExecutionParameters : ICloneable
	{
		private string _sqlQuery;
		private string _orderBy;
		private string _returnColumns;

		internal string SqlQuery
		{
			get { return _sqlQuery; }
		}

		internal string OrderBy
		{
			get { return _orderBy; }
		}

		internal string ReturnColumns
		{
			get { return _returnColumns; }
		}

		internal void SetDirectExecutionParameters(string sqlQuery, string orderBy, string returnColumns)
		{
			_sqlQuery = sqlQuery;
			_orderBy = orderBy;
			_returnColumns = returnColumns;
		}

		/// <summary>
		/// Copies the three string references. Strings are immutable and the fields change only by
		/// reassignment, so later Set calls on either object do not affect the other.
		/// </summary>
		public object Clone()
		{
			return this.MemberwiseClone();
		}
	}
}

namespace SourceCode.Install.SQL
{
	using System.Collections.Generic;
	using System.Data;
	using System.Data.SqlClient;
	using System.Linq;

	/// <summary>
	/// A query result row
	/// </summary>
	public class DBQueryResultRow : List<DBQueryResult>
	{
		/// <summary>
		/// The columns, avoid looping over entire database result every time we want to know if a specified column is available.
		/// </summary>
		private readonly List<string> _columns = new List<string>();

		/// <summary>
		/// Initializes a new instance of the <see cref="DBQueryResultRow"/> class.
		/// </summary>
		/// <param name="dr">The dr.</param>
		public DBQueryResultRow(ref SqlDataReader dr)
		{
			//Load all fields returned into the array list
			for (var j = 0; j < dr.FieldCount; j++)
			{
				var columnName = dr.GetName(j);

				// A query returning two columns with the same name keeps both fields, but the name
				// is listed only once.
				if (!_columns.Contains(columnName))
				{
					_columns.Add(columnName);
				}

				// DBNull.ToString gives an empty string, so NULL and empty text can't be told
				// apart.
				Add(new DBQueryResult(columnName, dr.GetValue(j).ToString()));
			}
		}

		/// <summary>
		/// Gets the first value.
		/// </summary>
		/// <value>
		/// The first value.
		/// </value>
		public string FirstValue
		{
			// Throws when the row has no columns.
			get { return this[0].Value; }
		}
		
		/// <summary>
		/// Gets the <see cref="System.String"/> with the specified column name.
		/// </summary>
		/// <value>
		/// The <see cref="System.String"/>.
		/// </value>
		/// <param name="columnName">Name of the column.</param>
		/// <returns></returns>
		public string this[string columnName]
		{
			// The first column with that name wins; an unknown name throws
			// InvalidOperationException, so call HasColumn first.
			get { return this.First(column => column.Name == columnName).Value; }
		}

		/// <summary>
		/// Determines whether the specified name has column.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns>
		///   <c>true</c> if the specified name has column; otherwise, <c>false</c>.
		/// </returns>
		public bool HasColumn(string name)
		{
			return _columns.Contains(name);
		}

		/// <summary>
		/// Returns a <see cref="System.String" /> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String" /> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			var returnString = string.Empty;
			foreach (var result in this)
			{
				returnString = returnString + result + "\n";
			}

			return returnString;
		}
	}
}

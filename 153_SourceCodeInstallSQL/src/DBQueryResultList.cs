namespace SourceCode.Install.SQL
{
	using System;
	using System.Collections.Generic;
	using SourceCode.Install.Logging;

	/// <summary>
	/// Query result set
	/// </summary>
	public sealed class DBQueryResultList : List<DBQueryResultRow>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DBQueryResultList"/> class.
		/// </summary>
		public DBQueryResultList()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DBQueryResultList"/> class.
		/// </summary>
		/// <param name="script">The script.</param>
		/// <param name="connectionString">The connection string.</param>
		public DBQueryResultList(string script, string connectionString)
		{
			Script = script;
			ConnectionString = connectionString;
		}

		/// <summary>
		/// Gets the columns.
		/// </summary>
		/// <value>
		/// The columns.
		/// </value>
		public List<string> Columns
		{
			get
			{
				var result = new List<string>();
				if (FirstRow != null)
				{
					foreach (var @field in FirstRow)
					{
						// Load all column names of the first row
						result.Add(@field.Name);
					}
				}

				return result;
			}
		}

		/// <summary>
		/// Gets or sets the connection string.
		/// </summary>
		/// <value>
		/// The connection string.
		/// </value>
		public string ConnectionString
		{
			get;
			set;
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="DBQueryResultList"/> is empty.
		/// </summary>
		/// <value>
		///   <c>true</c> if empty; otherwise, <c>false</c>.
		/// </value>
		public bool Empty
		{
			// Empty when there is no row. A null first value is never seen, since row values come
			// from ToString and are never null.
			get { return FirstRow == null || FirstRow.FirstValue == null; }
		}

		/// <summary>
		/// Gets the first result.
		/// </summary>
		/// <value>
		/// The first result.
		/// </value>
		public string FirstResult
		{
			get
			{
				//Validate that the row is not null
				if (FirstRow == null)
				{
					Log.Write("No FirstResult in DBQueryResultList");
				}

				// Null means no row at all; a SQL NULL in the first column gives an empty string
				// instead.
				return FirstRow == null ? null : FirstRow.FirstValue;
			}
		}

		/// <summary>
		/// Gets the first row.
		/// </summary>
		/// <value>
		/// The first row.
		/// </value>
		public DBQueryResultRow FirstRow
		{
			get
			{
				// Only the first row is checked; rows from later result sets are not considered.
				return Count == 0 ? null : this[0];
			}
		}

		/// <summary>
		/// Gets or sets the script.
		/// </summary>
		/// <value>
		///   the script.
		/// </value>
		public string Script
		{
			get;
			set;
		}

		/// <summary>
		/// Returns a <see cref="System.String"></see> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"></see> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			var returnString = string.Empty;
			foreach (var row in this)
			{
				// One line per field, each row followed by a blank line.
				returnString = returnString + row + "\n";
			}

			return returnString;
		}
	}
}

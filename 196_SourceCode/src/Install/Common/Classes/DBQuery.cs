/*
 * Runs SQL text against SQL Server and turns every returned row into lists of name/value string
 * pairs. A script file can first be cut into batches on its GO lines, and those batches passed to
 * the list overload of RunQuery, which runs them one at a time through the single-query overload.
 * Each query opens and disposes its own connection, so no connection is shared between calls. The
 * only shared state is the static LastException, which each single query clears on entry and sets
 * on failure. Results come back as a DBQueryResultList of DBQueryResultRow objects, each holding
 * DBQueryResult name/value pairs in reader column order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace SourceCode.Install.Common.Classes
{
	/// <summary>
	/// To use a DBQuery you need a string list of queries to be run and the connection string to the database
	/// Call the RunQuery method to execute all the queries and return the results
	/// E.g.
	/// 
	/// List<string> Queries = new List<string>();
	/// Queries.Add("SELECT '" + type + "'");
	/// 
	/// string ConnectionString = "integrated security=SSPI;initial catalog=NameOfDB;data source=NameOfDataSource";
	/// 
	/// DBQueryResultList TypeResults = DBQuery.RunQuery(Queries, ConnectionString);
	/// </summary>
	public static class DBQuery
	{
		/// <summary>
		/// The text of the  last exception encountered while executing any queries, or an empty string.
		/// </summary>
		public static string LastException;

		/// <summary>
		/// There are times when an SQL file contains indivudual scripts that have to be broken up in order
		/// for them to run.  This generally happens with CREATE statements.  This function has been initially
		/// written to address issues for installing 4.0 machines, but was written on the assumption that it
		/// could be used for any type of instruction (INSERT, ALTER, etc.).
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public static List<string> GetScriptSectionsFromFile(string fileName)
		{
			// Splits case-insensitively on a whole word GO that is followed by a non-letter or the
			// end of the text and has no run of two or more dashes before it on the same line, so
			// a commented-out GO or a word such as GOTO does not split; the GO and the one
			// character after it are removed. For example "CREATE TABLE T (x int)\nGO\nINSERT ..."
			// yields "CREATE TABLE T (x int)\n" and the insert batch.
			List<string> scriptSections = Regex.Split(File.ReadAllText(fileName), @"(?i-msnx:\b(?<!-{2,}.*)GO(?:[^a-zA-Z]|$))").ToList();
			//Trim whitespace and drop empty script sections.
			for (int i = scriptSections.Count - 1; i >= 0; i--)
			{
				// Iterates from the end so that RemoveAt never shifts an entry not yet visited; a
				// file holding only whitespace and GO lines returns an empty list.
				scriptSections[i] = scriptSections[i].Trim();
				if (scriptSections[i].Equals(""))
				{
					scriptSections.RemoveAt(i);
				}
			}
			return scriptSections;
		}

		/// <summary>
		/// This function will loop through the queries calling the RunQuery function for each query
		/// passed in.
		/// </summary>
		/// <param name="queryStrings"> Queries to run </param>
		/// <param name="connectionString"> Connection String to the DB </param>
		public static void RunQuery(List<string> queryStrings, string connectionString, bool log = true)
		{
			// Keeps the most recent non-empty error across the loop, because each inner call
			// resets LastException; without it a failing query followed by a succeeding one would
			// leave no error. For example, if the second of three queries fails, LastException
			// ends up holding that error. The rows each query returns are discarded.
			string lastError = string.Empty;
			foreach (string queryString in queryStrings)
			{
				RunQuery(queryString, connectionString, log);
				if (!string.IsNullOrEmpty(LastException))
				{
					lastError = LastException;
				}
			}
			LastException = lastError;
		}

		/// <summary>
		/// This function will run a query against a DB where you are looking for results in return.
		/// </summary>
		/// <param name="queryString"> Query to run </param>
		/// <param name="connectionString"> Connection String to the DB </param>
		/// <returns> A list of results of all queries passed in.  The list item has one result per entry of the appropriate query</returns>
		public static DBQueryResultList RunQuery(string queryString, string connectionString, bool log = true)
		{
			LastException = string.Empty;
			if (log)
			{
				// WriteIndent here pairs with WriteUnindent at the end, and both are gated on the
				// same log flag, so trace indentation stays balanced.
				SC_Trace.WriteIndent("Start RunQuery");
				SC_Trace.Write("Query: {0}", queryString);
			}

			//Create a list to put all our results into
			var returnResults = new DBQueryResultList();
			using (var myConnection = new SqlConnection(connectionString))
			{
				try
				{
					// Opening the connection sits inside the try, so a bad connection string or an
					// unreachable server is caught like a bad query and yields an empty list with
					// LastException set.
					myConnection.Open();
					SqlCommand myCommand = myConnection.CreateCommand();
					myCommand.Connection = myConnection;
					myCommand.CommandText = queryString;
					// Only the first result set is read; rows from any later SELECT in the same
					// text are not collected.
					IDataReader dataReader = myCommand.ExecuteReader();
					while (dataReader.Read())
					{
						// Each row copies every column out as a string at read time, so the rows
						// stay usable after the reader and connection are gone.
						returnResults.Add(new DBQueryResultRow(ref dataReader));
					}
				}
				catch (Exception e)
				{
					// The full exception text, including the stack, goes into LastException, while
					// only the message goes to the trace.
					LastException = e.ToString();
					SC_Trace.Write("Exception occurred while running query: {0}", e.Message);
				}
			}
			if (log)
			{
				SC_Trace.WriteUnindent("End RunQuery, results: {0}", returnResults.Count);
			}
			// Rows read before an exception are still returned alongside the error.
			return returnResults;
		}
	}

	/// <summary>
	/// A class to hold a query result.  The name is that of the column, and the value is that of the value.
	/// </summary>
	public class DBQueryResult
	{
		/// <summary>
		/// Name is the reader column name and Value the column value already turned into a string;
		/// both are fixed at construction.
		/// </summary>
		public readonly string Name;
		public readonly string Value;

		public DBQueryResult(string fieldName, string fieldValue)
		{
			Name = fieldName;
			Value = fieldValue;
		}

		public override string ToString()
		{
			// Produces, for example, "Id : 5".
			return Name + " : " + Value;
		}
	}


	/// <summary>
	/// This class houses all DBQueryResultRow.  This class has accessors for
	/// the overall column names and for the first row in the collection.
	/// </summary>
	public sealed class DBQueryResultList : System.Collections.Generic.List<DBQueryResultRow>
	{
		/// <summary>
		/// Gets all of the column names that are available in the collection.
		/// Even if a specific row does not contain a result, its column will still be present here.
		/// Order of column names is not preserved.
		/// </summary>
		/// <returns> Returns a list of all column names present in a query's results. </returns>
		public List<string> Columns
		{
			get
			{
				// Names are taken only from the first row, in that row's column order. An empty
				// list comes back when there are no rows, and a repeated column name appears as
				// often as the query returned it.
				List<string> columns = new List<string>();
				if (FirstRow != null)
				{
					foreach (DBQueryResult subItem in FirstRow)
					{
						columns.Add(subItem.Name);
					}
				}
				return columns;
			}
		}

		/// <summary>
		/// Returns whether or not this DBQueryResultList actually has any results
		/// </summary>
		public bool Empty
		{
			// True when there are no rows; otherwise the answer depends on the first row's first
			// value.
			get { return FirstRow == null || FirstRow.FirstValue == null; }
		}

		/// <summary>
		/// Gets the first value of the first row in this collection.
		/// </summary>
		/// <returns> Returns the first value in the first row in the collection. </returns>
		public string FirstResult
		{
			get
			{
				if (FirstRow == null)
				{ SC_Trace.Write("No FirstResult in DBQueryResultList"); }
				// Null when there are no rows, after the trace line above.
				return FirstRow != null ? FirstRow.FirstValue : null;
			}
		}

		/// <summary>
		/// Gets the first row in the collection.
		/// </summary>
		/// <returns> The first row of the collection or null. </returns>
		public DBQueryResultRow FirstRow
		{
			get
			{
				// Null rather than an exception when the list is empty, which the other accessors
				// rely on.
				return (Count != 0) ? this[0] : null;
			}
		}

		/// <summary>
		/// Converts this collection of results into a string with tabs and newlines separating columns/rows.
		/// </summary>
		/// <returns> A string detailing the querry results. </returns>
		public override string ToString()
		{
			string returnString = string.Empty;
			foreach (DBQueryResultRow item in this)
			{
				// Each row is followed by a newline, so two rows give "Id : 1\tName : A\t\nId :
				// 2\tName : B\t\n", and an empty list gives an empty string.
				returnString += item + "\n";
			}
			return returnString;
		}
	}

	/// <summary>
	/// A specific result set from a query.  Houses DBQueryResults in a collection to represent a database row.
	/// </summary>
	public class DBQueryResultRow : System.Collections.Generic.List<DBQueryResult>
		{
		/// <summary>
		/// Collects each distinct column name once in reader order, while the list itself keeps
		/// every column, including repeated names.
		/// </summary>
		private readonly System.Collections.Generic.List<string> _columns = new System.Collections.Generic.List<string>();

		/// <summary>
		/// Create a result set from a database reader by pulling the column names and their values from this instance.
		/// </summary>
		/// <param name="dr"> An existing reader that has already been executed. </param>
		public DBQueryResultRow(ref IDataReader dr)
		{
			for (int i = 0; i < dr.FieldCount; i++)
			{
				string name = dr.GetName(i);
				if (!_columns.Contains(name))
				{
					_columns.Add(name);
				}
				// DBNull values become empty strings through ToString, so a NULL column cannot be
				// told apart from an empty string here.
				Add(new DBQueryResult(name, dr.GetValue(i).ToString()));
			}
		}

		/// <summary>
		/// Gets the first value of this result set.
		/// </summary>
		public string FirstValue
		{
			// Throws ArgumentOutOfRangeException when the row has no columns.
			get { return this[0].Value; }
		}

		/// <summary>
		/// Gets the value from a particular named column.
		/// </summary>
		/// <param name="columnName"> The name of the column. </param>
		/// <returns> The value of the column specified by the argument. </returns>
		public string this[string columnName]
		{
			// Names compare exactly and case-sensitively. With repeated column names the first one
			// wins, and a missing name throws InvalidOperationException from First.
			get { return this.First(column => column.Name == columnName).Value; }
		}
		/// <summary>
		/// Converts this result set to a tab delimited string.
		/// </summary>
		/// <returns> This result rowset, as a tab delimited string. </returns>
		public override string ToString()
		{
			string returnString = string.Empty;
			foreach (DBQueryResult result in this)
			{
				returnString += result + "\t";
			}
			return returnString;
		}
	}
}

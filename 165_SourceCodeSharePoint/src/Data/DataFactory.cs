/*
 * Builds tables inside one shared DataSet: it gets or creates a table by name, adds text columns
 * to an empty table, and makes rows from key/value pairs. A row can only set columns that already
 * exist, so columns must be added before rows.
 */
using System;
using System.Collections;
using System.Data;
using System.Web.UI.WebControls;

namespace SourceCode.SharePoint.Data
{
	public class DataFactory
	{
		#region Private Members
		private DataSet _dsMain = new DataSet();
		#endregion
		#region Public Properties

		internal DataSet DSMain
		{
			get { return _dsMain; }
			set { _dsMain = value; }
		}

		public DataTable GetDataTable(
			string tableName, 
			bool createNew)
		{
			DataTable dt = null;

			// When the table is missing and createNew is false, the result is null.
			if (_dsMain.Tables.Contains(tableName))
			{
				dt = _dsMain.Tables[tableName];
			}
			else if (createNew)
			{
				dt = _dsMain.Tables.Add(tableName);
			}

			return dt;
		}

		public DataTable AddColumns(DataTable dataTbl, params string[] colHeaders)
		{
			// Columns are added only while the table has none, so a second call on a table that
			// has columns changes nothing.
			if (dataTbl.Columns.Count == 0)
			{
				DataColumn dCol = null;
				foreach (string colHeader in colHeaders)
				{
					dCol = new DataColumn(colHeader);
					dataTbl.Columns.Add(dCol);
				}
			}

			return dataTbl;
		}

		/// <summary>
		/// A null value becomes an empty string and any other value its ToString text. The row is
		/// created but not added to the table, so the caller must add it.
		/// </summary>
		public DataRow AddNewRow(DataTable dt, Hashtable rowData)
		{
			DataRow drow = dt.NewRow();

			foreach (DictionaryEntry item in rowData)
			{
				if (item.Value == null)
				{
					drow[item.Key.ToString()] = "";
				}
				else
				{
					drow[item.Key.ToString()] = item.Value.ToString();
				}
			}
			return drow;
		}

		#endregion        
	}
}

/*
 * Builds string-typed DataTables in one shared DataSet: GetDataTable finds or optionally creates a
 * named table, AddColumns gives an empty table its columns, and AddNewRow fills a row from a
 * Hashtable keyed by column name. The returned row is detached, so the caller must add it to the
 * table's Rows.
 */
#region Using

using System;
using System.Data;
using System.Collections;
using SourceCode.Workflow.RuntimeServices;

#endregion

/// <summary>
///     Utility class for creating DataTables (containing data to users) and DataSets (storing the DataTables)
/// </summary>
/// <remarks>
///     Use this class to
///         -  extract data from K2 Datafields in a consistent format that can then be transformed to a dataview for users
///         -  put data from external sources (i.e. databases) in a consistent format that can then be transformed to a dataview for users
/// </remarks>
public class DataFactory
{

    private DataSet _dsMain = new DataSet();

    internal DataSet DSMain
    {
        get { return _dsMain; }
        set { _dsMain = value; }
    }

    // Gets back a DataTable from a DataSet
    public DataTable GetDataTable(string tableName, bool createNew)
    {

        DataTable dt = null;

        // Test if the table exists already
        if (_dsMain.Tables.Contains(tableName))
        {
            dt = _dsMain.Tables[tableName];
        }
        else
        {

            // An existing table is returned whatever createNew says, while a missing one with
            // createNew false yields null.
            if (createNew)
            {
                // Create a new DataTable
                dt = _dsMain.Tables.Add(tableName);
            }
        }

        return dt;

    }


    // Add columns to DataTable
    public DataTable AddColumns(DataTable dataTbl, params string[] colHeaders)
    {

        // See if we need to add any columns
        if (dataTbl.Columns.Count == 0)
        {

            DataColumn dataColumn = null;

            // Reached only for a table without columns, so later calls on that table ignore
            // colHeaders; a header repeated within one call makes Columns.Add throw.
            foreach (string colHeader in colHeaders)
            {

                // Create the column
                dataColumn = new DataColumn(colHeader);

                // Add the new column to the table
                dataTbl.Columns.Add(dataColumn);

            }

        }
        return dataTbl;

    }


    // Create a new DataRow for a DataTable
    public DataRow AddNewRow(DataTable dt, Hashtable rowData)
    {

        DataRow dr = dt.NewRow();

        foreach (DictionaryEntry de in rowData)
        {
            // Null becomes an empty string and other values their ToString text, so {Name: null,
            // Age: 42} gives Name "" and Age "42"; a key with no matching column makes the indexer
            // throw.
            if (de.Value == null)
            {
                dr[de.Key.ToString()] = "";
            }
            else
            {
                dr[de.Key.ToString()] = de.Value.ToString();
            }
        }

        return dr;

    }

}

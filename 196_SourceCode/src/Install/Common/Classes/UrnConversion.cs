/*
 * Rewrites URL values in a table into "urn:host:port:path" form. ReplaceUrn reads every row of the
 * named table and checks each column after the first. For any value that passes the URL check, it
 * calls UpdateUrn, which updates that single cell by row ID on a second connection. The first
 * column must be an int and the table must have an ID column for updates to reach the row. Errors
 * are logged, not thrown.
 */
using System;
using System.Data.SqlClient;

namespace SourceCode.Install.Common.Classes
{
    public static class UrnConversion
    {
        public static void ReplaceUrn(string dbName, string connectionstring)
        {
            using (SqlConnection myConnection = new SqlConnection(connectionstring))
            {
                try
                {
                    myConnection.Open();
                    SqlCommand cmd = myConnection.CreateCommand();
                    cmd.Connection = myConnection;

                    try
                    {
                        // dbName is used as a table name and placed directly into the query text.
                        cmd.CommandText = "SELECT * FROM " + dbName;

                        SqlDataReader reader = cmd.ExecuteReader();

                        while (reader.Read())
                        {
                            // If the first column is not an int, this cast throws, which ends the
                            // scan of all remaining rows.
                            int id = (int)reader[0];
                            for (int i = 1; i < reader.FieldCount; i++)
                            {
                                string values = reader[i].ToString();

                                if (Helpers.Helper.IsValidUrl(values))
                                {
                                    // The reader stays open on the first connection while each
                                    // update uses its own, separate connection.
                                    UpdateUrn(connectionstring, dbName, id, reader.GetName(i), values);
                                }
                            }            
                        }
                    }
                    catch (Exception ex)
                    {
                        // An error stops the remaining rows, but updates already made are kept.
                        SC_Trace.Write("Exeception while executing script: {0}", ex.ToString());
                    }
                    finally
                    {
                        // cleanup
                        cmd.Dispose();
                        myConnection.Close();
                    }
                }
                catch (Exception ex)
                {
                    SC_Trace.Write("Exception while updating database: {0}", ex.ToString());
                }
            }
        }

        static void UpdateUrn(string connectionstring, string tableName, int id, string columnName, string currentUrl)
        {

            using (SqlConnection myConnection = new SqlConnection(connectionstring))
            {
                try
                {
                    myConnection.Open();
                    SqlCommand cmd = myConnection.CreateCommand();
                    cmd.Connection = myConnection;
                    // A string the Uri class cannot parse throws here and is logged by the outer
                    // catch, leaving that cell unchanged.
                    Uri uri = new Uri(currentUrl);
                    string newUrl = string.Format("urn:{0}:{1}:{2}", uri.Host, uri.Port, uri.AbsolutePath.Trim(new []{'/'}).ToLower());
                    try
                    {
                        // Table and column names are inserted as text; only the new value and the
                        // row ID are parameters.
                        cmd.CommandText = string.Format("UPDATE {0} SET {1} = @newUrl WHERE ID = @id", tableName, columnName);
                        cmd.Parameters.AddWithValue("@newUrl", newUrl);
                        cmd.Parameters.AddWithValue("@id", id);

                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        SC_Trace.Write("Exeception while executing script: {0}", ex.ToString());
                    }
                    finally
                    {
                        // cleanup
                        cmd.Dispose();
                        myConnection.Close();
                    }
                }
                catch (Exception ex)
                {
                    SC_Trace.Write("Exception while updating database: {0}", ex.ToString());
                }
            }
        }
    }
}

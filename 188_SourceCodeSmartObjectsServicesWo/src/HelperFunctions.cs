/*
 * Reads workflow field definitions from the workflow database through stored procedures and turns
 * each result row into a DataField or XMLField entry. It also offers small helpers: empty-value
 * strings by type code, an inner join of two DataTables, a DateTime comparison to the second, and
 * DacSettings construction. Each reader method creates a command from the supplied DacSettings and
 * binds either the process name and version or the activity ID. It resolves the Name column and
 * the Type or Schema column by ordinal once, then loops over the rows. The XML readers pull an XSD
 * out of the stored schema text and parse it with the shared ValidationCallback.
 */
using System;
using System.Data;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using SourceCode.Common;
using SourceCode.Data;
using SourceCode.Data.DacClient;
using SourceCode.Xml;

namespace SourceCode.SmartObjects.Services.Workflow
{
    internal static class HelperFunctions
    {
        /// <summary>
        /// Maps a type code to a literal default string. Codes 3 and 4 both give "0.0" and codes 5
        /// and 6 both give "0". Code 7 and any code not listed, such as 0 or a negative number,
        /// give an empty string.
        /// </summary>
        public static string GetEmptyValue(int type)
        {
            switch (type)
            {
                case 1:
                    return bool.FalseString;
                case 2:
                    return "1901/01/01";
                case 3:
                    return "0.0";
                case 4:
                    return "0.0";
                case 5:
                    return "0";
                case 6:
                    return "0";
                case 7:
                    return string.Empty;
                default:
                    return string.Empty;
            }
        }

        public static string FormatObjectName(string objectName)
        {
            return FormatSmartObject.FormatSystemName(objectName);
        }

        public static DataFields GetProcessDataFields(string procFullName, int procVersion, DacSettings workflowDacSettings)
        {
            DataFields dataFields = new DataFields();

            using (var cmd = workflowDacSettings.CreateCommand("[Server].[soGetProcessDataFields]", CommandType.StoredProcedure))
            {
                cmd.Parameters.AddWithValue("@ProcFullName", procFullName);
                cmd.Parameters.AddWithValue("@Version", procVersion);

                using (IDataReader reader = cmd.ExecuteReader())
                {
                    // Ordinals are looked up once, before the loop, rather than on every row;
                    // GetOrdinal throws if the procedure's result has no column with that name.
                    int nameOrdinal = reader.GetOrdinal("Name");
                    int typeOrdinal = reader.GetOrdinal("Type");

                    while (reader.Read())
                    {
                        // Contains scans the list and compares names ignoring case, so when the
                        // procedure returns a name twice only the first row's Type is kept.
                        if (!dataFields.Contains(reader.GetString(nameOrdinal)))
                        {
                            DataField dataField = new DataField();
                            dataField.Name = reader.GetString(nameOrdinal);
                            dataField.Type = reader.GetByte(typeOrdinal);
                            dataFields.Add(dataField);
                        }
                    }
                }
            }

            return dataFields;
        }

        /// <summary>
        /// Works the same way as GetProcessDataFields, but each row's Schema text is parsed into an
        /// XmlSchema, and XML parse failures are reported with the process name, version and field
        /// name.
        /// </summary>
        public static XMLFields GetProcessXMLFields(string procFullName, int procVersion, DacSettings workflowDacSettings)
        {
            XMLFields xmlFields = new XMLFields();

            using (var cmd = workflowDacSettings.CreateCommand("[Server].[soGetProcessXMLFields]", CommandType.StoredProcedure))
            {
                cmd.Parameters.AddWithValue("@ProcFullName", procFullName);
                cmd.Parameters.AddWithValue("@Version", procVersion);

                using (IDataReader reader = cmd.ExecuteReader())
                {
                    int nameOrdinal = reader.GetOrdinal("Name");
                    int schemaOrdinal = reader.GetOrdinal("Schema");

                    while (reader.Read())
                    {
                        if (!xmlFields.Contains(reader.GetString(nameOrdinal)))
                        {
                            XMLField xmlField = new XMLField();
                            xmlField.Name = reader.GetString(nameOrdinal);

                            try
                            {
                                XmlDocument schemaXmlDoc = reader.GetString(schemaOrdinal).CreateXmlDocument(false);

                                StringReader sr = null;

                                // The first branch matches a root element whose local name is
                                // "schema" in any namespace and passes its whole markup on.
                                // Otherwise the text content of the first Schema element anywhere
                                // in the document is treated as the schema source.
                                if (schemaXmlDoc.DocumentElement.SelectSingleNode("/*[local-name()='schema']") != null)
                                {
                                    sr = new StringReader(schemaXmlDoc.DocumentElement.SelectSingleNode("/*[local-name()='schema']").OuterXml);
                                }
                                else if (schemaXmlDoc.DocumentElement.SelectSingleNode("//Schema") != null)
                                {
                                    sr = new StringReader(schemaXmlDoc.DocumentElement.SelectSingleNode("//Schema").InnerText);
                                }

                                // When neither form is found, the field is not added at all;
                                // because Contains then still returns false, a later row with the
                                // same name can supply it.
                                if (sr != null)
                                {
                                    // Parsing reports problems through ValidationCallback, so a
                                    // schema error aborts the whole read instead of producing a
                                    // partial schema.
                                    XmlSchema schema = XmlSchema.Read(sr, new ValidationEventHandler(ValidationCallback));
                                    xmlField.Schema = schema;
                                    xmlFields.Add(xmlField);
                                }
                            }
                            catch (XmlException ex)
                            {
                                // Only XmlException is wrapped here; the plain Exception thrown by
                                // ValidationCallback passes through unchanged.
                                throw new XmlException(string.Format(Resources.exInvalidXml, procFullName, procVersion, xmlField.Name, ex.Message), ex);
                            }
                        }
                    }
                }
            }

            return xmlFields;
        }

        /// <summary>
        /// Warnings write only the "WARNING: " prefix to the console and parsing continues; errors
        /// stop parsing by throwing with the handler's message.
        /// </summary>
        static void ValidationCallback(object sender, ValidationEventArgs args)
        {
            if (args.Severity == XmlSeverityType.Warning)
            {
                Console.Write("WARNING: ");
            }
            else if (args.Severity == XmlSeverityType.Error)
            {
                throw new Exception(args.Message);
            }
        }

        /// <summary>
        /// Unlike the process version, rows are not checked by name, so every row the procedure
        /// returns becomes an entry, including repeated names.
        /// </summary>
        public static DataFields GetActivityDataFields(int activityID, DacSettings workflowDacSettings)
        {
            DataFields dataFields = new DataFields();

            using (var cmd = workflowDacSettings.CreateCommand("[Server].[soGetActivityDataFields]", CommandType.StoredProcedure))
            {
                cmd.Parameters.AddWithValue("@ActID", activityID);

                using (IDataReader reader = cmd.ExecuteReader())
                {
                    int nameOrdinal = reader.GetOrdinal("Name");
                    int typeOrdinal = reader.GetOrdinal("Type");

                    while (reader.Read())
                    {
                        DataField dataField = new DataField();
                        dataField.Name = reader.GetString(nameOrdinal);
                        dataField.Type = reader.GetByte(typeOrdinal);
                        dataFields.Add(dataField);
                    }
                }
            }

            return dataFields;
        }

        /// <summary>
        /// Same extraction as GetProcessXMLFields, but there is no try/catch, so an XmlException
        /// from parsing reaches the caller without the process and field details.
        /// </summary>
        public static XMLFields GetActivityXMLFields(int activityID, DacSettings workflowDacSettings)
        {
            XMLFields xmlFields = new XMLFields();

            using (var cmd = workflowDacSettings.CreateCommand("[Server].[soGetActivityXMLFields]", CommandType.StoredProcedure))
            {
                cmd.Parameters.AddWithValue("@ActID", activityID);
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    int nameOrdinal = reader.GetOrdinal("Name");
                    int schemaOrdinal = reader.GetOrdinal("Schema");

                    while (reader.Read())
                    {
                        if (!xmlFields.Contains(reader.GetString(nameOrdinal)))
                        {
                            XMLField xmlField = new XMLField();
                            xmlField.Name = reader.GetString(nameOrdinal);

                            XmlDocument schemaXmlDoc = reader.GetString(schemaOrdinal).CreateXmlDocument(false);

                            StringReader sr = null;

                            if (schemaXmlDoc.DocumentElement.SelectSingleNode("/*[local-name()='schema']") != null)
                            {
                                sr = new StringReader(schemaXmlDoc.DocumentElement.SelectSingleNode("/*[local-name()='schema']").OuterXml);
                            }
                            else if (schemaXmlDoc.DocumentElement.SelectSingleNode("//Schema") != null)
                            {
                                sr = new StringReader(schemaXmlDoc.DocumentElement.SelectSingleNode("//Schema").InnerText);
                            }

                            if (sr != null)
                            {
                                XmlSchema schema = XmlSchema.Read(sr, new ValidationEventHandler(ValidationCallback));
                                xmlField.Schema = schema;
                                xmlFields.Add(xmlField);
                            }
                        }
                    }
                }
            }
            return xmlFields;
        }

        /// <summary>
        /// Performs an inner join: each First row is paired with every Second row whose join-column
        /// values match. The output columns are all of First's columns followed by all of Second's,
        /// and parent rows without a match are left out.
        /// </summary>
        public static DataTable Join(DataTable First, DataTable Second, DataColumn[] FJC, DataColumn[] SJC)
        {
            // Create Empty Table
            DataTable table = new DataTable("Join");

            // Use a DataSet to leverage DataRelation
            using (DataSet ds = new DataSet())
            {
                // Add copies of the two input DataTable
                ds.Tables.AddRange(new DataTable[] { First.Copy(), Second.Copy() });

                // Identify the joining column in the FIRST table
                DataColumn[] parentcols = new DataColumn[FJC.Length];

                // Columns are found again by name in the copies, because a DataRelation needs
                // columns that belong to tables inside the same DataSet.
                for (int i = 0; i < parentcols.Length; i++)
                    parentcols[i] = ds.Tables[0].Columns[FJC[i].ColumnName];

                // Identify the joining column in the SECOND table
                DataColumn[] childcols = new DataColumn[SJC.Length];

                for (int i = 0; i < childcols.Length; i++)
                    childcols[i] = ds.Tables[1].Columns[SJC[i].ColumnName];

                // Create DataRelation
                DataRelation relation = new DataRelation(string.Empty, parentcols, childcols, false);
                // Passing false for createConstraints adds no unique constraint on the parent
                // columns, so repeated key values in First are allowed and each such row joins on
                // its own.
                ds.Relations.Add(relation);

                // Create columns in output table
                for (int i = 0; i < First.Columns.Count; i++)
                    table.Columns.Add(First.Columns[i].ColumnName, First.Columns[i].DataType);

                for (int j = 0; j < Second.Columns.Count; j++)
                {
                    if (!table.Columns.Contains(Second.Columns[j].ColumnName))
                    {
                        table.Columns.Add(Second.Columns[j].ColumnName, Second.Columns[j].DataType);
                    }
                    else
                    {
                        // A name already in the output gets a suffix; for example, if both tables
                        // have "ID", the output has "ID" and then "ID_Second".
                        table.Columns.Add(Second.Columns[j].ColumnName + "_Second", Second.Columns[j].DataType);
                    }
                }

                // Loads a row in the output table based on corresponding 
                // parent row in the first table using LoadDataRow
                table.BeginLoadData();

                foreach (DataRow parentrow in ds.Tables[0].Rows)
                {
                    DataRow[] childrows = parentrow.GetChildRows(relation);
                    // A parent row with no matching child rows adds nothing, which is what makes
                    // this an inner join.
                    if (childrows != null && childrows.Length > 0)
                    {
                        object[] parentarr = parentrow.ItemArray;

                        foreach (DataRow childrow in childrows)
                        {
                            object[] childarr = childrow.ItemArray;
                            // Parent values come first and child values after them, matching the
                            // order in which the output columns were added above.
                            object[] load = new object[parentarr.Length + childarr.Length];
                            Array.Copy(parentarr, 0, load, 0, parentarr.Length);
                            Array.Copy(childarr, 0, load, parentarr.Length, childarr.Length);
                            // The output table has no primary key, so LoadDataRow always adds a
                            // new row, and passing true leaves that row in the Unchanged state.
                            table.LoadDataRow(load, true);
                        }
                    }
                }

                table.EndLoadData();
            }
            return table;
        }

        private static DataTable Join(DataTable First, DataTable Second, DataColumn FJC, DataColumn SJC)
        {
            return Join(First, Second, new DataColumn[] { FJC }, new DataColumn[] { SJC });
        }

        private static DataTable Join(DataTable First, DataTable Second, string FJC, string SJC)
        {
            // Column names are resolved on the given tables; the main overload then finds the same
            // names again in its copies.
            return Join(First, Second, new DataColumn[] { First.Columns[FJC] }, new DataColumn[] { Second.Columns[SJC] });
        }

        public static bool CompareDateTimeToNearestSecond(DateTime first, DateTime second)
        {
            // Subtracting the sub-second ticks truncates both values to whole seconds, so
            // 10:00:05.900 and 10:00:05.100 compare equal while 10:00:05.900 and 10:00:06.000 do
            // not.
            first = first.AddTicks(-(first.Ticks % TimeSpan.TicksPerSecond));
            second = second.AddTicks(-(second.Ticks % TimeSpan.TicksPerSecond));

            // DateTime subtraction compares only tick values and ignores Kind, so a UTC value and
            // a local value with the same ticks are treated as equal.
            return (first - second).TotalSeconds == 0;
        }

        /// <summary>
        /// Creates the DAC settings from a connection string. 
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        public static DacSettings CreateDacSettings(string connectionString)
        {
            return new DacSettings()
            {
                ConnectionString = connectionString
            };
        }
    }
}

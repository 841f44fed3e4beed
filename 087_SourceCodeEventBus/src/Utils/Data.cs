/*
 * Turns a DataTable into an XML string with a "data" root and one "item" element for each row.
 * Each non-binary column becomes an attribute named by the lowercased column name. Byte array
 * columns become child elements in a second pass over the columns, after all the row's attributes.
 */
using System;
using System.Text;
using System.Xml;
using System.Data;
using System.Data.SqlClient;

using SourceCode.EventBus.Configuration;

namespace SourceCode.EventBus.Utils
{
    public class Data
    {
        private const string CLASSNAME = "SourceCode.EventBus.Utils.Data";
        /// <summary>
        /// Omitting the declaration makes the output start directly at the data element.
        /// </summary>
        private static readonly XmlWriterSettings _writerSettings = new XmlWriterSettings() { OmitXmlDeclaration = true };

        public static string GetXml(DataTable dataTable)
        {
            StringBuilder builder = new StringBuilder();
            string xmlString;

            using (XmlWriter xml = XmlWriter.Create(builder, _writerSettings))
            {
                xml.WriteStartElement("data");

                // A null table still yields an empty data root element.
                if (dataTable != null)
                {
                    foreach (DataRow row in dataTable.Rows)
                    {
                        xml.WriteStartElement("item");

                        foreach (DataColumn column in row.Table.Columns)
                        {
                            switch (column.DataType.FullName)
                            {
                                // Byte arrays become child elements holding base64 in CDATA; they
                                // are written after all attributes of the row, since attributes
                                // must be written before child elements.
                                case "System.Byte[]":
                                    break;
                                // Dates use the fixed "dd MMM yyyy HH:mm:ss" pattern; a DBNull
                                // value is written as an empty string.
                                case "System.DateTime":
                                    xml.WriteAttributeString(column.ColumnName.ToLower(), row[column] == DBNull.Value ? string.Empty : Formatting.DateToDateTimeString((DateTime)row[column]));
                                    break;
                                default:
                                    // Other types use ToString, so a DBNull value becomes an empty
                                    // string, and numbers are formatted in the current culture.
                                    xml.WriteAttributeString(column.ColumnName.ToLower(), row[column].ToString());
                                    break;
                            }
                        }
                        foreach (DataColumn column in row.Table.Columns)
                        {
                            if (column.DataType.FullName == "System.Byte[]")
                            {
                                // A DBNull value gives an empty element.
                                xml.WriteStartElement(column.ColumnName.ToLower());
                                if (row[column] != DBNull.Value)
                                {
                                    // For example, the bytes 1, 2, 3 become "AQID".
                                    var base64String = Convert.ToBase64String((byte[])row[column]);
                                    xml.WriteCData(base64String);
                                }
                                xml.WriteEndElement();
                            }
                        }
                        xml.WriteEndElement();
                    }
                }

                xml.WriteEndElement();
                // Flushing first makes sure all buffered output is in the builder before it is
                // read.
                xml.Flush();
                xmlString = builder.ToString();
            }

            return xmlString;
        }

        private static void logMessage(string source, long messageCode, object logger, params string[] messageParameters)
        {
        }
    }
}

/*
 * Extension methods that move SmartObject data between the client object model and serialized
 * forms. Method lookups find the create, read, update, delete and list methods by their type,
 * preferring configured defaults for read and list, and IsDataDeployable needs all five plus a
 * unique property. Property values travel through an ArchiveX as ordered strings: the
 * SetRuntimeData overloads write one record per property, and the GetRuntimeData overloads read
 * name/value pairs back, with the scnull marker standing for an empty value. DataTables move as
 * gzip-compressed XML with an inline schema, and unique read-method return values round-trip
 * through a small properties XML built by SerializeInputData and read by DeserializeInputData.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Principal;
using System.Xml.Linq;
using System.Xml.XPath;
using SourceCode.Serialization;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Runtime.ServiceBroker;

namespace SourceCode.Runtime.Services.SmartObjects
{
    /// <summary>
    /// <seealso cref="SourceCode.SmartObjects.Client.SmartObject"/> extensions
    /// </summary>
    public static class ClientExtensions
    {
        /// <summary>
        /// Marker text that stands for an empty value in archive and image XML data; readers turn
        /// it back into string.Empty, and the image, file and hyperlink writers emit it when a
        /// field is empty.
        /// </summary>
        const string SCNULL = "scnull";

        /// <summary>
        /// Deserializes a <see cref="Stream"/> into a <see cref="System.Data.DataTable"/>
        /// </summary>
        /// <param name="stream"></param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <returns></returns>
        public static DataTable DeserializeDataTable(this Stream stream)
        {
            // A null stream is rejected up front, so the failure names the argument instead of
            // surfacing later inside Seek.
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            // Rewinds first so a stream the caller has just written, such as the one
            // SerializeDataTable returns, is read from its start; the stream must therefore
            // support seeking.
            stream.Seek(0, SeekOrigin.Begin);
            // leaveOpen is true, so disposing the gzip wrapper does not close the caller's stream,
            // and the caller still owns it.
            using (GZipStream gzip = new GZipStream(stream, CompressionMode.Decompress, true))
            {
                using (DataSet dataSet = new DataSet())
                {
                    // IncludeSchema matches the writer in SerializeDataTable, so column types come
                    // back from the embedded schema instead of being inferred as strings.
                    dataSet.SchemaSerializationMode = SchemaSerializationMode.IncludeSchema;
                    dataSet.ReadXml(gzip);
                    // Only the first table is returned; a payload with no table makes this index
                    // throw.
                    return dataSet.Tables[0];
                }
            }
        }

        /// <summary>
        /// Deserializes xml input data and applies it to the <see cref="SmartMethodBase"/> object instance
        /// </summary>
        /// <param name="smartMethodBase"></param>
        /// <param name="inputData"></param>
        public static void DeserializeInputData(this SmartMethodBase smartMethodBase, string inputData)
        {
            // Null or empty input, or a null target, is a silent no-op rather than an error.
            if (string.IsNullOrEmpty(inputData) || smartMethodBase == null)
            {
                return;
            }
            // Expects the shape SerializeInputData writes, e.g. <properties><property
            // name="Id">5</property></properties>, which sets input property Id to "5".
            // Descendants matches property elements at any depth.
            var properties = XElement.Parse(inputData).Descendants("property");
            foreach (var propertyElement in properties)
            {
                // A property element without a name attribute makes Attribute return null, so
                // reading Value here throws NullReferenceException.
                string propertyName = propertyElement.Attribute("name").Value;
                // Names with no matching input property are skipped, so extra or stale entries in
                // the XML do no harm.
                if (smartMethodBase.InputProperties.Contains(propertyName))
                {
                    smartMethodBase.InputProperties[propertyName].Value = propertyElement.Value;
                }
            }
        }

        /// <summary>
        /// Retrieves the name of the create method
        /// </summary>
        /// <param name="smartObject"></param>
        /// <returns></returns>
        public static string GetCreateMethod(this SmartObject smartObject)
        {
            // OfType keeps only SmartMethod entries, and FirstOrDefault yields the first create
            // method's name, or null when there is none; IsDataDeployable relies on that null.
            return smartObject.AllMethods.OfType<SmartMethod>().Where(m => m.Type == MethodType.create).Select(m => m.Name).FirstOrDefault();
        }

        /// <summary>
        /// Retrieves the name of the delete method
        /// </summary>
        /// <param name="smartObject"></param>
        /// <returns></returns>
        public static string GetDeleteMethod(this SmartObject smartObject)
        {
            return smartObject.AllMethods.OfType<SmartMethod>().Where(m => m.Type == MethodType.delete).Select(m => m.Name).FirstOrDefault();
        }

        /// <summary>
        /// Serializes the return property values of the method to execute into a data table stream.
        /// </summary>
        /// <param name="smartObject"></param>
        /// <returns></returns>
        public static Stream GetItemDefinition(this SmartObject smartObject)
        {
            // Without a method to execute, or when that name is not among Methods, there is
            // nothing to describe, so the caller gets null instead of a stream.
            if (string.IsNullOrEmpty(smartObject.MethodToExecute) || !smartObject.Methods.Contains(smartObject.MethodToExecute))
            {
                return null;
            }
            SmartMethod method = smartObject.Methods[smartObject.MethodToExecute];
            // The table's columns come from the update method's input table, while the values come
            // from the executing method's return properties.
            DataTable dataTable = smartObject.GetInputTable(smartObject.GetUpdateMethod());
            DataRow dataRow = dataTable.NewRow();
            foreach (SmartProperty property in method.ReturnProperties)
            {
                // Empty values are skipped so their cells stay unset, except Hyperlink and Image
                // properties, which are copied even when empty.
                if (property.Value != string.Empty || property.Type == PropertyType.Hyperlink || property.Type == PropertyType.Image)
                {
                    // Only return properties that have a matching column are copied; the rest are
                    // dropped without error.
                    if (dataTable.Columns.Contains(property.Name))
                    {
                        dataRow[property.Name] = (object)property.Value;
                    }
                }
            }
            // The row is added to the table after it is filled, so the serialized table holds
            // exactly this one row.
            dataTable.Rows.Add(dataRow);
            return dataTable.SerializeDataTable();
        }

        /// <summary>
        /// Retrieves the name of the listing method
        /// </summary>
        /// <param name="smartObject"></param>
        /// <returns></returns>
        public static string GetListMethod(this SmartObject smartObject)
        {
            // A configured default List method wins; only when none is set does it fall back to
            // the first method whose type is list.
            var listMethod = smartObject.GetDefaultMethod(DefaultsMethodType.List);
            if (listMethod == null)
            {
                listMethod = smartObject.AllMethods.Where(m => m.Type == MethodType.list).Select(m => m.Name).FirstOrDefault();
            }
            return listMethod;
        }

        /// <summary>
        /// Retrieves the name of the read method
        /// </summary>
        /// <param name="smartObject"></param>
        /// <returns></returns>
        public static string GetReadMethod(this SmartObject smartObject)
        {
            // A configured default Read method wins; otherwise the first method whose type is read
            // is used. HasUniquePropert and SerializeInputData both index Methods with this name.
            var readMethod = smartObject.GetDefaultMethod(DefaultsMethodType.Read);
            if (readMethod == null)
            {
                readMethod = smartObject.AllMethods.Where(m => m.Type == MethodType.read).Select(m => m.Name).FirstOrDefault();
            }
            return readMethod;
        }

        /// <devdoc>
        /// <para>
        /// Extension method for deserializing the <see cref="SourceCode.SmartObjects.Client.SmartProperty" /> classes.
        /// </para>
        /// </devdoc>
        public static void GetRuntimeData(this SmartObject smartObject, ArchiveX ax)
        {
            // The first three strings of the archive are read and discarded only to advance the
            // reader; the read order must match the writer exactly.
            ax.GetString();
            ax.GetString();
            ax.GetString();
            // The count is read as a 64-bit value, then that many name and value string pairs
            // follow.
            long paramCount = ax.GetInt64();
            for (int count = 0; count < paramCount; count++)
            {
                string name = ax.GetString();
                string value = ax.GetString();
                // Properties not found by name (index -1) are skipped, but their value has already
                // been read, so the archive stays aligned for the next pair.
                int propertyIdx = smartObject.Properties.GetIndexbyName(name);
                if (propertyIdx != -1)
                {
                    smartObject.Properties[propertyIdx].GetRuntimeData(value);
                }
            }
        }
        /// <devdoc>
        /// <para>
        /// Extension method for deserializing the <see cref="SourceCode.SmartObjects.Client.SmartProperty" /> classes.
        /// </para>
        /// </devdoc>
        public static void GetRuntimeData(this SmartProperty smartProperty, string value)
        {
            // Both the scnull marker and an empty or null string clear the property to
            // string.Empty.
            if (value == SCNULL || string.IsNullOrEmpty(value))
            {
                smartProperty.Value = string.Empty;
                return;
            }

            DateTime date;
            // Date values are parsed with the current culture and rewritten in the sortable
            // pattern yyyy-MM-ddTHH:mm:ss; a date string that fails to parse, and every other
            // type, is stored unchanged.
            if (smartProperty.Type == PropertyType.Date && DateTime.TryParse(value, DateTimeFormatInfo.CurrentInfo, DateTimeStyles.None, out date))
            {
                smartProperty.Value = string.Format("{0:s}", date);
            }
            else
            {
                smartProperty.Value = value;
            }
        }

        /// <devdoc>
        /// <para>
        /// Extension method for deserializing the <see cref="SourceCode.SmartObjects.Client.SmartProperty" /> classes.
        /// </para>
        /// </devdoc>
        public static void GetRuntimeData(this SmartImageProperty imageProperty, string value)
        {
            // Empty input clears both fields in the else branch; otherwise the value must be XML
            // shaped as <image><name>…</name><content>…</content></image>.
            if (!string.IsNullOrEmpty(value))
            {
                using (StringReader stringReader = new StringReader(value))
                {
                    XPathNavigator xPathNavigator = new XPathDocument(stringReader).CreateNavigator();
                    // SelectSingleNode returns null when the element is missing, so reading Value
                    // here would then throw NullReferenceException.
                    string fileName = xPathNavigator.SelectSingleNode("image/name").Value;
                    string content = xPathNavigator.SelectSingleNode("image/content").Value;
                    // scnull is the empty marker that the image SetRuntimeData writes for an empty
                    // FileName, so it is turned back into string.Empty here.
                    if (fileName == SCNULL)
                    {
                        imageProperty.FileName = string.Empty;
                    }
                    else
                    {
                        imageProperty.FileName = fileName;
                    }
                    // Content is handled the same way as FileName: the marker becomes empty text
                    // and any other text is kept as it is.
                    if (content == SCNULL)
                    {
                        imageProperty.Content = string.Empty;
                    }
                    else
                    {
                        imageProperty.Content = content;
                    }
                }
            }
            else
            {
                imageProperty.Content = string.Empty;
                imageProperty.FileName = string.Empty;
            }
        }
        /// <devdoc>
        /// <para>
        /// Extension method for deserializing the <see cref="SourceCode.SmartObjects.Client.SmartProperty" /> classes.
        /// </para>
        /// </devdoc>
        public static void GetRuntimeData(this SmartFileProperty fileProperty, string value)
        {
            // Same parsing as the image overload: the value is read from an image root with name
            // and content children, the marker maps to empty text, and empty input clears both
            // fields.
            if (!string.IsNullOrEmpty(value))
            {
                using (StringReader stringReader = new StringReader(value))
                {
                    XPathNavigator xPathNavigator = new XPathDocument(stringReader).CreateNavigator();
                    // The file name comes from image/name and the content from image/content, the
                    // same element paths the image overload reads.
                    string fileName = xPathNavigator.SelectSingleNode("image/name").Value;
                    string content = xPathNavigator.SelectSingleNode("image/content").Value;
                    if (fileName == SCNULL)
                    {
                        fileProperty.FileName = string.Empty;
                    }
                    else
                    {
                        fileProperty.FileName = fileName;
                    }
                    if (content == SCNULL)
                    {
                        fileProperty.Content = string.Empty;
                    }
                    else
                    {
                        fileProperty.Content = content;
                    }
                }
            }
            else
            {
                fileProperty.Content = string.Empty;
                fileProperty.FileName = string.Empty;
            }
        }
        /// <devdoc>
        /// <para>
        /// Extension method for deserializing the <see cref="SourceCode.SmartObjects.Client.SmartProperty" /> classes.
        /// </para>
        /// </devdoc>
        public static void GetRuntimeData(this SmartHyperlinkProperty hyperlinkProperty, string value)
        {
            // Same XML shape as the image overload; empty input clears both Link and Display.
            if (!string.IsNullOrEmpty(value))
            {
                using (StringReader stringReader = new StringReader(value))
                {
                    XPathNavigator xPathNavigator = new XPathDocument(stringReader).CreateNavigator();
                    // The name element holds the display text and the content element holds the
                    // link target.
                    string displayText = xPathNavigator.SelectSingleNode("image/name").Value;
                    string link = xPathNavigator.SelectSingleNode("image/content").Value;
                    // The scnull marker maps to an empty display text, so an empty Display written
                    // by SetRuntimeData comes back empty.
                    if (displayText == SCNULL)
                    {
                        hyperlinkProperty.Display = string.Empty;
                    }
                    else
                    {
                        hyperlinkProperty.Display = displayText;
                    }
                    if (link == SCNULL)
                    {
                        hyperlinkProperty.Link = string.Empty;
                    }
                    else
                    {
                        hyperlinkProperty.Link = link;
                    }
                }
            }
            else
            {
                hyperlinkProperty.Link = string.Empty;
                hyperlinkProperty.Display = string.Empty;
            }
        }

        /// <summary>
        /// Retrieves the name of the update method
        /// </summary>
        /// <param name="smartObject"></param>
        /// <returns></returns>
        public static string GetUpdateMethod(this SmartObject smartObject)
        {
            // First method of type update, or null; GetItemDefinition uses it to choose the table
            // layout.
            return smartObject.AllMethods.OfType<SmartMethod>().Where(m => m.Type == MethodType.update).Select(m => m.Name).FirstOrDefault();
        }

        /// <summary>
        /// Determines if the specified smart object has unique property
        /// </summary>
        /// <param name="smartObject"></param>
        /// <returns></returns>
        public static bool HasUniquePropert(this SmartObject smartObject)
        {
            // Uses the read method's input properties, not all properties; IsDataDeployable calls
            // this only after GetReadMethod has returned a non-null name, thanks to short-circuit
            // evaluation.
            var readMethod = smartObject.GetReadMethod();
            foreach (SmartProperty property in smartObject.Methods[readMethod].InputProperties)
            {
                if (property.IsUnique)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines if the smart object is deployable with this service broker
        /// </summary>
        /// <param name="smartObject"></param>
        /// <returns></returns>
        public static bool IsDataDeployable(this SmartObject smartObject)
        {
            // Each check runs only if the previous one passed, so HasUniquePropert is reached only
            // once a read method is known to exist.
            return smartObject.GetCreateMethod() != null
                   && smartObject.GetUpdateMethod() != null
                   && smartObject.GetReadMethod() != null
                   && smartObject.GetListMethod() != null
                   && smartObject.GetDeleteMethod() != null
                   && smartObject.HasUniquePropert();
        }

        /// <summary>
        /// Determines if the smart object is deployable with this service broker
        /// </summary>
        /// <param name="smartObjectDefinition"></param>
        /// <returns></returns>
        public static bool IsDataDeployable(this ISmartObjectDefinition smartObjectDefinition)
        {
            // Same five method checks as the SmartObject overload, but the final test looks at
            // every property of the definition rather than the read method's inputs.
            return smartObjectDefinition.GetCreateMethod() != null
                   && smartObjectDefinition.GetUpdateMethod() != null
                   && smartObjectDefinition.GetReadMethod() != null
                   && smartObjectDefinition.GetListMethod() != null
                   && smartObjectDefinition.GetDeleteMethod() != null
                   && smartObjectDefinition.HasUniqueProperty();
        }

        /// <summary>
        /// Retrieves the name of the create method (ISmartObjectDefinition)
        /// </summary>
        /// <param name="smartObjectDefinition"></param>
        /// <returns></returns>
        public static string GetCreateMethod(this ISmartObjectDefinition smartObjectDefinition)
        {
            // First definition method of type create, or null when there is none.
            return smartObjectDefinition.Methods.Where(m => m.Type == MethodDefinitionType.create).Select(m => m.Name).FirstOrDefault();
        }

        /// <summary>
        /// Retrieves the name of the update method (ISmartObjectDefinition)
        /// </summary>
        /// <param name="smartObjectDefinition"></param>
        /// <returns></returns>
        public static string GetUpdateMethod(this ISmartObjectDefinition smartObjectDefinition)
        {
            return smartObjectDefinition.Methods.Where(m => m.Type == MethodDefinitionType.update).Select(m => m.Name).FirstOrDefault();
        }

        /// <summary>
        /// Retrieves the name of the read method (ISmartObjectDefinition)
        /// </summary>
        /// <param name="smartObjectDefinition"></param>
        /// <returns></returns>
        public static string GetReadMethod(this ISmartObjectDefinition smartObjectDefinition)
        {
            return smartObjectDefinition.Methods.Where(m => m.Type == MethodDefinitionType.read).Select(m => m.Name).FirstOrDefault();
        }

        /// <summary>
        /// Retrieves the name of the listing method (ISmartObjectDefinition)
        /// </summary>
        /// <param name="smartObjectDefinition"></param>
        /// <returns></returns>
        public static string GetListMethod(this ISmartObjectDefinition smartObjectDefinition)
        {
            return smartObjectDefinition.Methods.Where(m => m.Type == MethodDefinitionType.list).Select(m => m.Name).FirstOrDefault();
        }

        /// <summary>
        /// Retrieves the name of the delete method (ISmartObjectDefinition)
        /// </summary>
        /// <param name="smartObjectDefinition"></param>
        /// <returns></returns>
        public static string GetDeleteMethod(this ISmartObjectDefinition smartObjectDefinition)
        {
            return smartObjectDefinition.Methods.Where(m => m.Type == MethodDefinitionType.delete).Select(m => m.Name).FirstOrDefault();
        }

        /// <summary>
        /// Determines if the specified smart object definition has unique property
        /// </summary>
        /// <param name="smartObjectDefinition"></param>
        /// <returns></returns>
        public static bool HasUniqueProperty(this ISmartObjectDefinition smartObjectDefinition)
        {
            // True when any property of the definition is marked unique, wherever it is used.
            return smartObjectDefinition.Properties.Where(x => x.IsUnique).Any();
        }

        /// <summary>
        /// Serializes a <see cref="DataTable"/> into <see cref="Stream"/>
        /// </summary>
        /// <param name="dataTable"></param>
        /// <returns></returns>
        public static Stream SerializeDataTable(this DataTable dataTable)
        {
            if (dataTable == null)
            {
                throw new ArgumentNullException("dataTable");
            }
            using (DataSet dataSet = new DataSet())
            {
                dataSet.SchemaSerializationMode = SchemaSerializationMode.IncludeSchema;
                // A DataTable can belong to only one DataSet at a time, so a table already held by
                // another DataSet makes this Add throw.
                dataSet.Tables.Add(dataTable);
                MemoryStream memoryStream = new MemoryStream();
                // leaveOpen is true so closing the gzip stream below leaves the MemoryStream
                // usable for the caller.
                GZipStream gzip = new GZipStream(memoryStream, CompressionMode.Compress, true);
                dataSet.WriteXml(gzip);
                // Closing flushes the remaining compressed bytes and the gzip footer; without it
                // the returned stream would be truncated and fail to decompress.
                gzip.Close();
                // Rewinds so the caller reads from the start; the caller owns and must dispose the
                // returned MemoryStream.
                memoryStream.Seek(0, SeekOrigin.Begin);
                return memoryStream;
            }
        }

        /// <summary>
        /// Serializes the input properties of <see cref="SmartObject"/> using their values into xml structure
        /// </summary>
        /// <param name="smartObject"></param>
        /// <returns></returns>
        public static string SerializeInputData(this SmartObject smartObject)
        {
            // Only unique return properties of the read method with a non-null value are kept,
            // e.g. Id = "5" yields one entry.
            var valuesForUniqueProperties = smartObject.Methods[smartObject.GetReadMethod()].ReturnProperties.OfType<SmartProperty>().Where(p => p.IsUnique && p.Value != null).Select(p => new { p.Name, p.Value }).ToList();
            // No unique values means there is nothing to identify the item, so null is returned
            // rather than an empty properties element.
            if (valuesForUniqueProperties.Count == 0)
            {
                return null;
            }
            // Produces the single-line form read by DeserializeInputData, e.g.
            // <properties><property name="Id">5</property></properties>.
            return new XElement("properties", valuesForUniqueProperties.Select(p => new XElement("property", p.Value, new XAttribute("name", p.Name)))).ToString(SaveOptions.DisableFormatting);
        }

        /// <devdoc>
        /// <para>
        /// Extension method for serializing the <see cref="SourceCode.SmartObjects.Client.SmartProperty" /> classes.
        /// </para>
        /// </devdoc>
        public static void SetRuntimeData(this SmartProperty smartProperty, ArchiveX ax, SmartMethodBase methodToExec)
        {
            // A null value writes nothing at all, so the property is absent from the archive
            // rather than written as empty.
            if (smartProperty.Value != null)
            {
                // Date values are normalized in place to the sortable pattern before writing, so
                // the property itself keeps the rewritten text afterwards.
                if (smartProperty.Type == PropertyType.Date && smartProperty.Value != null)
                {
                    DateTime date;
                    if (DateTime.TryParse(smartProperty.Value, DateTimeFormatInfo.CurrentInfo, DateTimeStyles.None, out date))
                    {
                        smartProperty.Value = string.Format("{0:s}", date);
                    }
                }

                // Writes five strings in fixed order: the runtime type name, property name,
                // property type, value and lowercase value behaviour; a reader must take them in
                // this order.
                ax.AddString(smartProperty.GetType().ToString());
                ax.AddString(smartProperty.Name);
                ax.AddString(smartProperty.Type.ToString());

                // An empty value is written as empty text, not as the scnull marker used by the
                // image, file and hyperlink overloads.
                if (string.IsNullOrEmpty(smartProperty.Value))
                {
                    ax.AddString(string.Empty);
                }
                else
                {
                    ax.AddString(smartProperty.Value);
                }

                ax.AddString(smartProperty.ValueBehaviour.ToString().ToLower());
            }
        }
        /// <devdoc>
        /// <para>
        /// Extension method for serializing the <see cref="SourceCode.SmartObjects.Client.SmartProperty" /> classes.
        /// </para>
        /// </devdoc>
        public static void SetRuntimeData(this SmartImageProperty imageProperty, ArchiveX ax, SmartMethodBase methodToExec)
        {
            // The record is written only if at least one of FileName or Content has text; when
            // both are empty or null, nothing is written.
            if (!string.IsNullOrEmpty(imageProperty.FileName) || !string.IsNullOrEmpty(imageProperty.Content))
            {
                // Six strings in fixed order: type name, property name, property type, file name,
                // content and lowercase value behaviour.
                ax.AddString(imageProperty.GetType().ToString());
                ax.AddString(imageProperty.Name);
                ax.AddString(imageProperty.Type.ToString());
                // An empty FileName is written as scnull and a null one as empty text, so for
                // example FileName "" with Content "abc" writes scnull then abc.
                if (imageProperty.FileName == string.Empty)
                {
                    ax.AddString(SCNULL);
                }
                else if (imageProperty.FileName != null)
                {
                    ax.AddString(imageProperty.FileName);
                }
                else
                {
                    ax.AddString(string.Empty);
                }
                // Content follows the same rule as FileName: empty becomes scnull, null becomes
                // empty text, and other text is written as it is.
                if (imageProperty.Content == string.Empty)
                {
                    ax.AddString(SCNULL);
                }
                else if (imageProperty.Content != null)
                {
                    ax.AddString(imageProperty.Content);
                }
                else
                {
                    ax.AddString(string.Empty);
                }
                ax.AddString(imageProperty.ValueBehaviour.ToString().ToLower());
            }
        }
        /// <devdoc>
        /// <para>
        /// Extension method for serializing the <see cref="SourceCode.SmartObjects.Client.SmartProperty" /> classes.
        /// </para>
        /// </devdoc>
        public static void SetRuntimeData(this SmartFileProperty fileProperty, ArchiveX ax, SmartMethodBase methodToExec)
        {
            // Written only when FileName or Content has text; otherwise the property leaves no
            // record in the archive.
            if (!string.IsNullOrEmpty(fileProperty.FileName) || !string.IsNullOrEmpty(fileProperty.Content))
            {
                // Same six-string layout as the image overload, with the file name and content in
                // the fourth and fifth places.
                ax.AddString(fileProperty.GetType().ToString());
                ax.AddString(fileProperty.Name);
                ax.AddString(fileProperty.Type.ToString());
                // Empty becomes scnull, null becomes empty text, and the image and file
                // GetRuntimeData overloads turn scnull back into empty text.
                if (fileProperty.FileName == string.Empty)
                {
                    ax.AddString(SCNULL);
                }
                else if (fileProperty.FileName != null)
                {
                    ax.AddString(fileProperty.FileName);
                }
                else
                {
                    ax.AddString(string.Empty);
                }
                if (fileProperty.Content == string.Empty)
                {
                    ax.AddString(SCNULL);
                }
                else if (fileProperty.Content != null)
                {
                    ax.AddString(fileProperty.Content);
                }
                else
                {
                    ax.AddString(string.Empty);
                }
                ax.AddString(fileProperty.ValueBehaviour.ToString().ToLower());
            }
        }
        /// <devdoc>
        /// <para>
        /// Extension method for serializing the <see cref="SourceCode.SmartObjects.Client.SmartProperty" /> classes.
        /// </para>
        /// </devdoc>
        public static void SetRuntimeData(this SmartHyperlinkProperty hyperlinkProperty, ArchiveX ax, SmartMethodBase methodToExec)
        {
            // Written only when Display or Link has text; when both are empty or null, nothing is
            // written.
            if (!string.IsNullOrEmpty(hyperlinkProperty.Display) || !string.IsNullOrEmpty(hyperlinkProperty.Link))
            {
                // Six strings: type name, property name, property type, display text, link and
                // lowercase value behaviour.
                ax.AddString(hyperlinkProperty.GetType().ToString());
                ax.AddString(hyperlinkProperty.Name);
                ax.AddString(hyperlinkProperty.Type.ToString());
                // Empty Display and Link are written as scnull and null ones as empty text,
                // matching the marker handling in the hyperlink GetRuntimeData.
                if (hyperlinkProperty.Display == string.Empty)
                {
                    ax.AddString(SCNULL);
                }
                else if (hyperlinkProperty.Display != null)
                {
                    ax.AddString(hyperlinkProperty.Display);
                }
                else
                {
                    ax.AddString(string.Empty);
                }
                if (hyperlinkProperty.Link == string.Empty)
                {
                    ax.AddString(SCNULL);
                }
                else if (hyperlinkProperty.Link != null)
                {
                    ax.AddString(hyperlinkProperty.Link);
                }
                else
                {
                    ax.AddString(string.Empty);
                }
                ax.AddString(hyperlinkProperty.ValueBehaviour.ToString().ToLower());
            }
        }

        /// <summary>
        /// Executes <see cref="Func{U}"/> under the context of the service account
        /// </summary>
        /// <typeparam name="U"></typeparam>
        /// <param name="func"></param>
        /// <returns></returns>
        public static U InvokeAsServiceAccount<U>(Func<U> func)
        {
            // Impersonating a zero token reverts the thread to the process identity for the using
            // block; disposing the context restores the caller's impersonation, even when func
            // throws.
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                return func();
            }
        }

        /// <summary>
        /// Returns the name of the first configured default method of the given type, or null when
        /// none is set, so GetReadMethod and GetListMethod fall back to a search by method type.
        /// </summary>
        static string GetDefaultMethod(this SmartObject smartObject, DefaultsMethodType defaultMethodType)
        {
            return smartObject
                .Default
                .DefaultMethods
                .OfType<SourceCode.SmartObjects.Client.DefaultMethod>()
                .Where(d => d.Type == defaultMethodType)
                .Select(d => d.Method.Name)
                .FirstOrDefault();
        }
    }
}

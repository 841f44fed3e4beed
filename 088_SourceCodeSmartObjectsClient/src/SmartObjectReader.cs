using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;
using SourceCode.SmartObjects.Client.Properties;

namespace SourceCode.SmartObjects.Client
{
    /// <summary>
    /// Class to allow reading of the output from an SO method when executed
    /// </summary>
    public class SmartObjectReader : DbDataReader, IDataReader, IEnumerable<IDataReader>
    {
        private bool _isClosed;
        private DataRow _current;
        private int _recordsAffected;
        private int _recordsRead;
        private int _transferRecords;
        private SmartObjectClientServer _server;
        private bool _resultsLeftOnServer;

        /// <summary>Structure of the table being read, used with Seek.</summary>
        internal DataTable TableStructure
        {
            get { return _tableStructure; }
        }

        /// <summary>
        /// The Total Record Count available, if the SmartObject supports FindReturnsCount/ListReturnsCount then this property may contain something else than RecordsAffected.
        /// Will return 0 or -1 for indeterminated, if the SmartObject supports it, returns the number of records that can be returned from the server.
        /// </summary>
        public int TotalRecordCount { get { return _totalRecordCount; } }
        private int _totalRecordCount = -1;

        private DataTable _tableStructure;
        // True if reading off the end of the records
        private bool _endOfReader;
        // Set to true at the end of each row or server read, this will cause more rows or results to be retrieved from the server (next read)
        private bool _getRecordsFromServer;
        private XmlReader _xmlReader;
        // Track whether Dispose has been called.
        private bool _disposed;

        /// <summary>
        /// Creates the datatable structure based on properties passed in, connects to smartobjectserver to get first set of records for reader.
        /// All other records are retrieved lazily (as required) from the smartobjectserver.
        /// </summary>
        /// <param name="propertyReference">List of the properties (used to create the data table)</param>
        /// <param name="smartObjectName">Name of the SmartObject, used when creating the DataTable</param>
        /// <param name="firstResults">The initial compressed bytearray between the server and this client with the results</param>
        /// <param name="recordCount">The number of records that can be returned from the server from this instance of execution (0 if no records available, -1 for indeterminated)</param>
        /// <param name="totalRecordCount">The number of records that can be returned from the server (0 if no records available, -1 for indeterminated)</param>
        /// <param name="transferRecords">The batch size the of records between the server and this client (0 if no records are to be transfered)</param>
        /// <param name="server">The server used to request further records</param>
        internal SmartObjectReader(Dictionary<long, SmartProperty> propertyReference, string smartObjectName, byte[] firstResults, int recordCount, int totalRecordCount, int transferRecords, SmartObjectClientServer server)
        {
            // With no property reference the reader is left with no table structure and no XML
            // reader, and most members will throw when used.
            if (propertyReference == null)
                return;

            _tableStructure = new DataTable();
            _tableStructure.TableName = smartObjectName;
            foreach (SmartProperty prop in propertyReference.Values)
            {
                // Columns are named by display name. DataTable refuses duplicate column names, so
                // two properties with the same display name make this throw.
                _tableStructure.Columns.Add(prop.Metadata.DisplayName, SmartObject.ConvertToType(prop.Type));
            }
            Initialize(firstResults, recordCount, totalRecordCount, transferRecords, server);
        }

        /// <summary>
        /// Creates a SmartObjectReader using the structure of the provided table.
        /// </summary>
        internal SmartObjectReader(DataTable dataTable, byte[] firstResults, int recordCount, int totalRecordCount, int transferRecords, SmartObjectClientServer server)
        {
            // The structure is cloned, without rows, so rows created by this reader never change
            // the caller's table.
            _tableStructure = dataTable.Clone();
            Initialize(firstResults, recordCount, totalRecordCount, transferRecords, server);
        }

        private void Initialize(byte[] firstResults, int recordCount, int totalRecordCount, int transferRecords, SmartObjectClientServer server)
        {
            _server = server;
            _recordsAffected = recordCount;
            _totalRecordCount = totalRecordCount;
            _transferRecords = transferRecords;

            // if first results not supplied (if this is for optimization and all the items requested have been optimized (cached) already) set endOfReader
            if (firstResults == null)
            {
                // When there are no first results the reader is at its end straight away. Read
                // returns false and RecordsAffected reports the rows read, which is 0.
                _endOfReader = true;
            }
            else
            {
                GetXmlReader(firstResults);

                // read past the first two elements
                if (_xmlReader.IsStartElement(Resources.ResultNode))
                {
                    // The opening result element is consumed here, so the first Read begins at the
                    // first line element.
                    _xmlReader.ReadStartElement(Resources.ResultNode);
                    _isClosed = false;
                }
                else
                    throw new Exception("File contains incorrect xml string");
            }
        }

        private void GetXmlReader(byte[] serverResults)
        {
            if (serverResults == null)
            {
                _resultsLeftOnServer = false;
            }
            else
            {
                MemoryStream compressedStream;
                // Byte 0 is a flag where 1 means more batches remain on the server. The rest of
                // the array is a GZip stream holding the XML. An empty array throws here.
                _resultsLeftOnServer = serverResults[0] == 1;
                if (_xmlReader != null)
                    _xmlReader.Close();
                compressedStream = new MemoryStream(serverResults, 1, serverResults.Length - 1);
                GZipStream str = new GZipStream(compressedStream, CompressionMode.Decompress);
                // Character checking is turned off so that the reader does not reject characters
                // invalid in XML that may appear in the server data.
                _xmlReader = XmlReader.Create(str, new XmlReaderSettings { CheckCharacters = false });
                _xmlReader.MoveToContent();
            }
        }

        /// <summary>
        /// Closes the Reader
        /// </summary>
        public override void Close()
        {
            _isClosed = true;
            if (this._server != null)
            {
                // The server is told to reset its reader. Closing does not unload the server; only
                // Dispose(true) does that, and only while results remain.
                this._server.ResetReader();
            }
        }

        /// <summary>Depth of the SmartObjectReader is always zero.</summary>
        public override int Depth
        {
            get
            {
                if (this._disposed)
                {
                    throw new ObjectDisposedException(base.ToString());
                }
                return 0;
            }
        }

        /// <summary>
        /// Returns the schema of the returned data
        /// </summary>
        public override DataTable GetSchemaTable()
        {
            DataTable returnTable;
            if (this._disposed)
            {
                throw new ObjectDisposedException(base.ToString());
            }
            // The schema comes from a DataTableReader over the empty structure, so it matches the
            // column names and types exactly.
            using (IDataReader sor = this._tableStructure.CreateDataReader())
            {
                returnTable = sor.GetSchemaTable();
            }
            return returnTable;
        }

        /// <summary>
        /// Gets a value that indicates whether the SmartObjectReader is closed.
        /// </summary>
        public override bool IsClosed
        {
            get { return _isClosed; }
        }

        /// <summary>
        /// Moves to next result set, which will always return false as the SmartObject engine only ever returns a single result set.
        /// </summary>
        public override bool NextResult()
        {
            if (this._disposed)
            {
                throw new ObjectDisposedException(base.ToString());
            }
            return false;
        }

        /// <summary>
        /// Seek to an arbitrary position within the data.
        /// </summary>
        /// <param name="offset">The record number of the row to seek to, 1 is the first row</param>
        /// <remarks>The method will seek to the required location in the dataset, the record returned by Read is the required rows record.
        /// Seek does not change the RecordsAffected nor the TotalRecordCount parameter, seek may be used to seek past the end of the dataset
        /// no records will be returned if this occurs.</remarks>
        public bool Seek(int offset)
        {
            bool recordRead;
            if (this._disposed)
            {
                throw new ObjectDisposedException(base.ToString());
            }
            // Seek and Read need a live connection only while more batches are waiting on the
            // server. Once everything has arrived they work offline.
            if( _resultsLeftOnServer && !IsConnected )
                throw new Exception("Server must be connected to use the reader");
            if (this.IsClosed)
            {
                return false;
            }
            // Offsets past RecordsAffected are clamped to the last record.
            if (_recordsAffected >= 0 && offset > _recordsAffected)
                offset = _recordsAffected;
            // Offsets are 1-based. Example: with a batch size of 50 and an offset of 120,
            // targetRecordBatch is 2, so the loop fetches two more batches and targetRecord is 120
            // - 100 = 20, the 20th line of that batch. A _transferRecords of 0 makes this division
            // throw.
            int targetRecordBatch = (offset - 1) / _transferRecords;
            int currentBatch = 1;
            // Batches are counted from the current position. Seek does not rewind, so it only
            // works forward from the start of the data.
            while (_resultsLeftOnServer && currentBatch <= targetRecordBatch)
            {
                currentBatch++;
                GetRecords();
            }
            if (_xmlReader.IsStartElement(Resources.ResultNode))
            {
                _xmlReader.ReadStartElement(Resources.ResultNode);
            }
            if (_xmlReader.IsStartElement(Resources.LineSeperator))
            {
                int targetRecord = offset - (targetRecordBatch * _transferRecords);
                // targetRecord runs from 1 to the batch size, so an offset that is an exact
                // multiple of the batch size is the last line of its batch. Example: offset 100
                // with a batch size of 50 gives targetRecord 50. Only an offset below 1 gives 0.
                if (targetRecord == 0)
                    targetRecord = _transferRecords;
                for (int i = 1; i < targetRecord; i++)
                {
                    // Skip passes over one whole line element, children included, so targetRecord
                    // - 1 lines are skipped.
                    _xmlReader.Skip();
                }
                _xmlReader.ReadStartElement(Resources.LineSeperator);

                _current = this._tableStructure.NewRow();
                int count = 0;
                while (_xmlReader.Name == Resources.RecordSeperator)
                {
                    string record = _xmlReader.ReadElementContentAsString();
                    // An empty or missing value leaves the cell at its default, normally DBNull,
                    // and the column index still moves on.
                    if (!string.IsNullOrEmpty(record))
                    {
                        DataColumn col = this._tableStructure.Columns[count];
                        if (col == null)
                            _current[count] = record;
                        else
                        {
                            switch (col.DataType.Name)
                            {
                                case "Decimal":
                                    // Decimal and Int64 values are parsed with the current culture
                                    // and then stored as strings. The DataRow converts them back
                                    // to the column type, and formats the culture would not accept
                                    // throw here.
                                    _current[count] = decimal.Parse(record, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent, NumberFormatInfo.CurrentInfo).ToString();
                                    break;
                                case "Int64":
                                    _current[count] = long.Parse(record, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent, NumberFormatInfo.CurrentInfo).ToString();
                                    break;
                                default:
                                    _current[count] = Converter.ChangeType(record, col.DataType, CultureInfo.CurrentCulture);
                                    break;
                            }
                        }
                    }
                    // Values are matched to columns by position only, so the server's value order
                    // must be the same as the column order.
                    count += 1;
                }
                this._recordsRead += 1;
                _xmlReader.ReadEndElement();
                // When the element after this row is the closing result element, the batch has
                // ended. When it is anything other than a line element, the next Read asks the
                // server for another batch.
                _endOfReader = _xmlReader.Name == Resources.ResultNode;
                _getRecordsFromServer = _xmlReader.Name != Resources.LineSeperator;
                recordRead = true;
            }
            else
                recordRead = false;
            return recordRead;
        }

        /// <summary>
        /// Reads the next row and returns true if the read was successful otherwise false if no more records
        /// </summary>
        /// <returns>True if read of next record was successful, false if no more records to read</returns>
        public override bool Read()
        {
            if (this._disposed)
            {
                throw new ObjectDisposedException(base.ToString());
            }
            if (_resultsLeftOnServer &&  !IsConnected)
                throw new Exception("Server must be connected to use the reader");
            if (this.IsClosed)
            {
                return false;
            }
            if (_resultsLeftOnServer && _getRecordsFromServer)
            {
                // The next batch is fetched before parsing. If the connection was lost, GetRecords
                // closes the reader, but parsing still continues on the XML reader that is already
                // open.
                GetRecords();
            }
            else if (_endOfReader)
            {
                return false;
            }
            // A newly fetched batch begins with its own result element, which has to be consumed
            // before the first line.
            if (_xmlReader.IsStartElement(Resources.ResultNode))
            {
                _xmlReader.ReadStartElement(Resources.ResultNode);
            }
            if (_xmlReader.IsStartElement(Resources.LineSeperator))
            {
                _xmlReader.ReadStartElement(Resources.LineSeperator);

                _current = this._tableStructure.NewRow();
                int count = 0;
                while (_xmlReader.Name == Resources.RecordSeperator)
                {
                    string record = _xmlReader.ReadElementContentAsString();
                    if (!string.IsNullOrEmpty(record))
                    {
                        DataColumn col = this._tableStructure.Columns[count];
                        if (col == null)
                            _current[count] = record;
                        else
                        {
                            switch (col.DataType.Name)
                            {
                                case "Decimal":
                                    _current[count] = decimal.Parse(record, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent, NumberFormatInfo.CurrentInfo).ToString();
                                    break;
                                case "Int64":
                                    _current[count] = long.Parse(record, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent, NumberFormatInfo.CurrentInfo).ToString();
                                    break;
                                default:
                                    _current[count] = Converter.ChangeType(record, col.DataType, CultureInfo.CurrentCulture);
                                    break;
                            }
                        }
                    }

                    count += 1;
                }
                this._recordsRead += 1;
                _xmlReader.ReadEndElement();
                _endOfReader = _xmlReader.Name == Resources.ResultNode;
                _getRecordsFromServer = _xmlReader.Name != Resources.LineSeperator;
                return true;
            }
            else
            {
                // No line element was found, so the reader stays at its end. RecordsAffected then
                // returns the number of rows actually read.
                _endOfReader = true;
                return false;
            }
        }

        /// <summary>
        /// The number of records affected.
        /// </summary>
        public override int RecordsAffected
        {
            get
            {
                if (this._disposed)
                {
                    throw new ObjectDisposedException(base.ToString());
                }
                // At the end, the count of rows actually read replaces the count the server
                // reported.
                if (this._endOfReader)
                {
                    return this._recordsRead;
                }
                return this._recordsAffected;
            }
        }

        /// <summary>
        /// Returns true if ther server connection is valid.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return _server != null && _server.Connection != null && _server.Connection.IsConnected;
            }
        }

        /// <summary>
        /// Disposes the SmartObjectReader.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the SmartObjectReader and the server connection, must be called to ensure the server is correctly unloaded.
        /// </summary>
        internal void Dispose(bool disposing)
        {
            if (disposing)
            {
                //make sure server is unloaded
                if (this.IsConnected && _resultsLeftOnServer && _server != null)
                {
                    // The server is unloaded only while unread batches remain, because once the
                    // last batch has arrived nothing is left to release.
                    _server.UnloadServer();
                }
            }
            // Close always runs, so ResetReader is still called when disposing is false or nothing
            // was left on the server.
            this.Close();
            _disposed = true;
        }

        #region IDataRecord Members

        /// <summary>
        /// Returns the number of fields in the smartobject
        /// </summary>
        public override int FieldCount
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(this.ToString());
                return _tableStructure.Columns.Count;
            }
        }

        /// <summary>
        /// Returns a boolean value for the value at index i
        /// </summary>
        /// <param name="i">Column index of value needed</param>
        /// <returns>Boolean value of value at column index i</returns>
        public override bool GetBoolean(int i)
        {
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());
            return (bool)_current[i];
        }

        /// <summary>
        /// Gets the byte value.
        /// </summary>
        /// <param name="i">Column index of value needed</param>
        /// <returns>byte value</returns>
        public override byte GetByte(int i)
        {
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());
            return (byte)_current[i];
        }

        /// <summary>
        /// Not supported, always throws.
        /// </summary>
        public override long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Gets the char value.
        /// </summary>
        /// <param name="i">Column index of value needed</param>
        /// <returns>char value</returns>
        public override char GetChar(int i)
        {
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());
            return (char)_current[i];
        }

        /// <summary>
        /// Not supported, always throws.
        /// </summary>
        public override long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Gets the name of the data type at column index
        /// </summary>
        /// <param name="i">Column index of value needed</param>
        /// <returns>Name of data type for column index</returns>
        public override string GetDataTypeName(int i)
        {
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());
            return _tableStructure.Columns[i].DataType.Name;
        }

        /// <summary>
        /// Gets the DateTime value.
        /// </summary>
        /// <param name="i">Column index of value needed</param>
        /// <returns>DateTime value</returns>
        public override DateTime GetDateTime(int i)
        {
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());
            return (DateTime)_current[i];
        }

        /// <summary>
        /// Gets the Decimal value.
        /// </summary>
        /// <param name="i">Column index of value needed</param>
        /// <returns>Decimal value</returns>
        public override decimal GetDecimal(int i)
        {
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());
            return (decimal)_current[i];
        }

        /// <summary>
        /// Gets the double precision value.
        /// </summary>
        /// <param name="i">Column index of value needed</param>
        /// <returns>Double precision value</returns>
        public override double GetDouble(int i)
        {
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());
            return (double)_current[i];
        }

        /// <summary>
        /// Gets the Type of the field at column index i.
        /// </summary>
        /// <param name="i">Column index of value needed</param>
        /// <returns>Type of the field at colum index</returns>
        public override Type GetFieldType(int i)
        {
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());
            return _tableStructure.Columns[i].DataType;
        }

        /// <summary>
        /// Gets the float precision value.
        /// </summary>
        /// <param name="i">Column index of value needed</param>
        /// <returns>Float precision value</returns>
        public override float GetFloat(int i)
        {
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());
            return (float)_current[i];
        }

        /// <summary>
        /// Gets the Guid value.
        /// </summary>
        /// <param name="i">Column index of value needed</param>
        /// <returns>Guid value</returns>
        public override Guid GetGuid(int i)
        {
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());
            return (Guid)_current[i];
        }

        /// <summary>
        /// Gets the short (16-bit) value.
        /// </summary>
        /// <param name="i">Column index of value needed</param>
        /// <returns>Short (16-bit) value</returns>
        public override short GetInt16(int i)
        {
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());
            return (short)_current[i];
        }

        /// <summary>
        /// Gets the integer (32-bit) value.
        /// </summary>
        /// <param name="i">Column index of value needed</param>
        /// <returns>Integer (32-bit) value</returns>
        public override int GetInt32(int i)
        {
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());
            return (int)_current[i];
        }

        /// <summary>
        /// Gets the Long (64-bit) value.
        /// </summary>
        /// <param name="i">Column index of value needed</param>
        /// <returns>Long (64-bit) value</returns>
        public override long GetInt64(int i)
        {
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());
            // The value is round-tripped through a string, so an Int64 column works whether the
            // cell holds a long or the string stored by Read.
            return long.Parse(_current[i].ToString());
        }

        /// <summary>
        /// Gets the name of the field at column index
        /// </summary>
        /// <param name="i">Column index of value needed</param>
        /// <returns>Name of field at column index</returns>
        public override string GetName(int i)
        {
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());
            return _tableStructure.Columns[i].ColumnName;
        }

        /// <summary>
        /// Gets the ordinal (index) of the column by name
        /// </summary>
        /// <param name="name">Name of the column</param>
        /// <returns>Column ordinal (column index)</returns>
        public override int GetOrdinal(string name)
        {
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());
            // An unknown name gives -1 here instead of the exception a DbDataReader normally
            // throws.
            if (_tableStructure.Columns.Contains(name))
                return _tableStructure.Columns[name].Ordinal;
            else
                return -1;
        }

        /// <summary>
        /// Gets the string value.
        /// </summary>
        /// <param name="i">Column index of value needed</param>
        /// <returns>string value</returns>
        public override string GetString(int i)
        {
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());
            return (string)_current[i];
        }

        /// <summary>
        /// Gets the object value.
        /// </summary>
        /// <param name="i">Column index of value needed</param>
        /// <returns>object value</returns>
        public override object GetValue(int i)
        {
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());
            return _current[i];
        }

        /// <summary>
        /// Gets the current row values
        /// </summary>
        /// <param name="values">Values array to be filled with values</param>
        /// <returns>The number of values filled in the array</returns>
        public override int GetValues(object[] values)
        {
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());
            // Only as many values are copied as both the array and the row can hold, and that
            // count is returned.
            int copyCount = Math.Min(values.Length, this.FieldCount);
            for (int i = 0; i < copyCount; i++)
            {
                values[i] = _current[i];
            }
            return copyCount;
        }

        /// <summary>
        /// Determines whether the value at column index i is null
        /// </summary>
        public override bool IsDBNull(int i)
        {
            if (_disposed)
                throw new ObjectDisposedException(this.ToString());
            return _current[i] == DBNull.Value;
        }

        /// <summary>
        /// Gets the column by specified column name.
        /// </summary>
        public override object this[string name]
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(this.ToString());
                return _current[name];
            }
        }

        /// <summary>
        /// Gets the column.
        /// </summary>
        public override object this[int i]
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(this.ToString());
                return _current[i];
            }
        }
        #endregion

        #region Server Records

        private void GetRecords()
        {
            if (IsClosed || !_resultsLeftOnServer)
                return;
            if (!IsConnected)
            {
                Close();
                return;
            }
            // The request asks for the next batch of _transferRecords rows. A null result marks
            // that no results are left on the server.
            byte[] serverResults = _server.ReturnResultsText(_transferRecords);
            GetXmlReader(serverResults);
        }
        #endregion

        #region IEnumerable<IDataReader> Members

        /// <summary>
        /// The same reader instance is yielded for every row, so each yielded value only holds the
        /// current row until the next step.
        /// </summary>
        System.Collections.Generic.IEnumerator<IDataReader> IEnumerable<IDataReader>.GetEnumerator()
        {
            while (Read())
            {
                yield return this;
            }
        }
        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Returns DbEnumerator
        /// </summary>
        public override System.Collections.IEnumerator GetEnumerator()
        {
            return new DbEnumerator(this);
        }
        #endregion

        internal int GetProviderType(int ordinal)
        {
            return SystemTypeToSOType(GetProviderSpecificFieldType(ordinal));
        }

        /// <summary>
        /// Need to cover all System Types (obviously can't cover ALL possible System Types)
        /// </summary>
        private int SystemTypeToSOType(Type sysType)
        {
            // Types are matched by their short Name only, so types with the same name in different
            // namespaces map alike. Any unlisted type gives -1.
            switch (sysType.Name)
            {
                case "Boolean":
                    return 5;
                case "Object":
                case "Byte[]":
                    return 8;
                case "DateTime":
                    return 6;
                case "Decimal":
                    return 3;
                case "Int64":
                case "Int16":
                case "Int32":
                    return 2;
                case "Guid":
                    return 11;
                case "String":
                    return 0;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Gets whether the reader has rows
        /// </summary>
        public override bool HasRows
        {
            get
            {
                //this requires knowing the total number of rows affected by a query
                //Count(*) cannot be used because SmartObjects don't support aggregation (such as Count function)
                //Checking the current row doesn't work if we are using the xml reader and have reached the end of a dataset (no face 
                //knowledge that is the end of the dataset until a new dataset is found, and thus no rows affected).
                //So I am using RecordsAffected here (Must remember this is the number of records affected per call, 
                //when the datareader is called batches of records are requested from the server so RecordsAffected says how many
                //have been affected since the last call..)
                return RecordsAffected != 0;
            }
        }

        /// <summary>
        /// Returns the results as a datatable, not to be used if reading more than one result set or if datasets contain lots of rows (use a data reader)
        /// </summary>
        internal DataTable GetDataTable()
        {
            DataTable resultTable = new DataTable();
            this.GetDataTable(resultTable);
            return resultTable;
        }

        internal void GetDataTable(DataTable returnTable)
        {
            returnTable.BeginLoadData();

            // If the reader is already at its end, Load would add nothing, so the schema is merged
            // instead. This keeps the columns even for an empty result.
            if (!_endOfReader)
                returnTable.Load(this);
            else
            {
                returnTable.Merge(this.TableStructure, false, MissingSchemaAction.AddWithKey);
                if (string.IsNullOrEmpty(returnTable.TableName))
                    returnTable.TableName = TableStructure.TableName;
            }

            returnTable.AcceptChanges();
            returnTable.EndLoadData();

        }

        /// <summary>
        /// Extracts all results (on server and returned already) to a CSV but first row is not a header
        /// (headers can be taken from GetScehamTable method).
        /// </summary>
        /// <returns>String in CSV format of entire result set</returns>
        internal string GetCSV()
        {
            StringBuilder sb = new StringBuilder();
            while (Read())
            {
                string seperator = string.Empty;
                for (int i = 0; i < FieldCount; i++)
                {
                    sb.Append(seperator + this[i].ToString());
                    seperator = ",";
                }
                sb.AppendLine();
            }
            return sb.ToString();
        }
    }
}

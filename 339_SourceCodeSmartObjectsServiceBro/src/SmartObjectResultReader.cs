/*
 * Builds and runs the SQL that turns the stored results of one or more SmartObject service
 * executions into one IDataReader. It supports paging, record-range filtering, a total-record
 * count and a records-affected count. Activate is the entry point: for list methods GetQuery
 * writes a WITH chain of common table expressions from each result's temp-table and select SQL,
 * then either maps and joins them or wraps a direct SQL statement, and BuildSQLQuery joins a count
 * query and a select query into one batch. Activate then steps through the result sets in the
 * order BuildSQLQuery wrote them, reading the counts and leaving the reader on the data.
 * ReturnServiceMapping fills ReturnColumns with generated aliases that GetReturnColumns,
 * FirstColumnName and the ORDER BY translation read later, so it must run first. Finished, Dispose
 * and the finalizer all lead to Close, which releases the reader, the results and the join.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using SourceCode.Data;
using SourceCode.Data.DacClient;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.ServiceBroker
{
    /// <summary>
    /// The Result returned from a SmartObject Execution
    /// </summary>
    public class SmartObjectResultReader : IDisposable
    {
        const string TotalRecordsColumnName = "__TotalRecords__";
        const string RecordsAffectedColumnName = "__RecordsAffected__";
        /// <summary>
        /// Token written into INTO and FROM clauses while the query is built. BuildSQLQuery
        /// replaces every occurrence anywhere in the finished text with the name the broker
        /// returns.
        /// </summary>
        const string RecordsAffectedTempTablePlaceholder = "__RecordsAffectedTempTablePlaceholder__";

        Broker _broker;

        /// <summary>
        /// Pairs a generated select-list alias, such as propname1, with the qualified
        /// "result.smartobject.property" name it stands for.
        /// </summary>
        class ExecuteColumnName
        {
            string _executeProperty;
            string _mappingName;
            public ExecuteColumnName(string executeProperty, string mappingName)
            {
                _executeProperty = executeProperty;
                _mappingName = mappingName;
            }

            public string ExecutePropertyName
            {
                get { return _executeProperty; }
            }

            public string MappingName
            {
                get { return _mappingName; }
            }

        }

        /// <summary>
        /// Ordered list of alias pairs, filled by ReturnServiceMapping and searched linearly in
        /// both directions. Each lookup returns the first match, or null when there is none.
        /// </summary>
        public class ExecuteColumnNames
        {
            List<ExecuteColumnName> _list = new List<ExecuteColumnName>();

            internal int Count
            {
                get { return _list.Count; }
            }

            /// <summary>
            /// Returns the execute property name of the first entry. FirstColumnName reads it only
            /// at index 0, after checking that Count is above zero.
            /// </summary>
            internal string this[int key]
            {
                get { return _list[0].ExecutePropertyName; }
            }

            public void Add(string executeProperty, string columnName)
            {
                _list.Add(new ExecuteColumnName(executeProperty, columnName));
            }

            /// <summary>
            /// Maps a qualified name such as "Result.SO.Prop" back to its generated alias.
            /// GetReturnColumns and the ORDER BY translation in GetQuery rely on this.
            /// </summary>
            internal string GetExecutePropertyName(string mappingName)
            {
                foreach (ExecuteColumnName sc in _list)
                {
                    if (sc.MappingName == mappingName)
                        return sc.ExecutePropertyName;
                }
                return null;
            }

            internal string GetMappingName(string executePropertyName)
            {
                foreach (ExecuteColumnName sc in _list)
                {
                    if (sc.ExecutePropertyName == executePropertyName)
                        return sc.MappingName;
                }
                return null;
            }
        }

        /// <summary>
        /// Set by Activate or through Reader. Close swaps it to null atomically, so it is closed
        /// only once.
        /// </summary>
        IDataReader _dbReader;
        DirectExecutionParameters _directExecutionParameters;
        /// <summary>
        /// An int rather than a bool so that Interlocked can flip it from 0 to 1 exactly once
        /// across threads.
        /// </summary>
        int _isDisposed;
        bool _isFinished;
        /// <summary>
        /// -1 means not yet known. Activate sets it from the records-affected row, or to 1 for a
        /// non-list reader, and turns any -1 that remains into 0.
        /// </summary>
        int _count = -1;
        /// <summary>
        /// Stays -1 unless IncludeTotalRecordCount is set and a count is read from the query or
        /// taken from the service result.
        /// </summary>
        int _totalRecordCount = -1;
        int _maxRecords;
        string _resultname = string.Empty;
        int _pageNumber;
        int _pageSize;
        SmartObjectResultCollection _results;
        /// <summary>
        /// ReturnServiceMapping adds entries here only when there is a join. For a single
        /// SmartObject it stays empty unless a caller adds entries through ReturnColumns.
        /// </summary>
        ExecuteColumnNames _returnColumns = new ExecuteColumnNames();
        BrokerPackage _smartObject;
        Guid _smartobjectguid = Guid.Empty;
        string _smartobjectname = string.Empty;
        SmartObjectJoin _soJoin;
        DacSettings _dacSettings;
        DacParameterCollection _dacParameters;
        /// <summary>
        /// Taken from the filter while the WHERE clause is built and added to the command in
        /// Activate. GetQuery therefore has to run before the command's parameters are added.
        /// </summary>
        DacParameterCollection _dacFilterParameters;
        int _startRecord;
        bool _totalstatus;
        /// <summary>
        /// Counter behind GetPropertyName. It is never reset, so every alias generated over the
        /// reader's lifetime is different.
        /// </summary>
        int propCount;
        /// <summary>
        /// Created unsignaled. No code in this class sets it.
        /// </summary>
        AutoResetEvent _resultReady;

        /// <summary>
        /// Only stores its arguments. No query is built or executed until Activate runs.
        /// </summary>
        internal SmartObjectResultReader(DacSettings dacSettings, BrokerPackage smartObject, int pageNumber, int pageSize, int startRecord, int maxRecords, DacParameterCollection parameters, Broker broker)
        {
            _results = new SmartObjectResultCollection();
            _dacSettings = dacSettings;
            _smartObject = smartObject;
            _dacParameters = parameters;
            _smartobjectname = smartObject.Name;
            _smartobjectguid = smartObject.Guid;
            _resultname = smartObject.ResultName;
            _pageNumber = pageNumber;
            _pageSize = pageSize;
            _startRecord = startRecord;
            _maxRecords = maxRecords;
            _broker = broker;
            _resultReady = new AutoResetEvent(false);
        }

        /// <summary>
        /// Finalizer path: the call marks the reader disposed but skips the managed cleanup,
        /// because Dispose(false) does nothing more.
        /// </summary>
        ~SmartObjectResultReader()
        {
            Dispose(false);
        }

        /// <summary>
        /// Number of resutls in the result reader.
        /// </summary>
        public int Count
        {
            get { return _count; }
        }

        /// <summary>
        /// Total number of records available for the result.
        /// </summary>
        public int TotalRecordCount
        {
            get { return _totalRecordCount; }
        }

        internal DirectExecutionParameters DirectExecutionParameters
        {
            get { return _directExecutionParameters; }
            set { _directExecutionParameters = value; }
        }

        /// <summary>
        /// Does the reader have data to read?
        /// </summary>
        public bool HasReturnRows
        {
            get
            {
                // True as soon as any contained result reports rows. An empty collection gives
                // false, and Activate then finishes at once.
                foreach (SmartObjectResult soResult in SOResultCollection)
                {
                    if (soResult.HasReturnRows)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Is the result object disposed?
        /// </summary>
        public bool IsDisposed
        {
            // CompareExchange with equal compare and replace values is an atomic read that never
            // changes the flag.
            get { return Interlocked.CompareExchange(ref _isDisposed, 0, 0) != 0; }
        }

        /// <summary>
        /// Has all results has been read?
        /// </summary>
        public bool IsFinished
        {
            get { return _isFinished; }
        }

        /// <summary>
        /// PageNumber used if paging option is selected.
        /// </summary>
        public int PageNumber
        {
            get { return _pageNumber; }
        }

        /// <summary>
        /// PageSize used if paging option is selected.
        /// </summary>
        public int PageSize
        {
            get { return _pageSize; }
        }

        bool IsResultFilter
        {
            // Filtering applies only when both values are non-negative and not both zero. For
            // example, start 5 with max 0 skips five rows with no cap, while start 0 with max 0,
            // or any negative value, means no filter.
            get { return _startRecord >= 0 && _maxRecords >= 0 && (_startRecord != 0 || _maxRecords != 0); }
        }

        /// <summary>
        /// Is the result from one SmartObject?
        /// </summary>
        public bool IsSingle
        {
            get
            {
                if (_soJoin == null)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Is the result from a Sql Query?
        /// </summary>
        public bool IsSQLQuery
        {
            get
            {
                if (this.DirectExecutionParameters != null)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Parameters used to execute SmartObject.
        /// </summary>
        public DacParameterCollection Parameters
        {
            get
            {
                // Collects parameters from every service result in order, then keeps only the
                // first of each name, compared case-insensitively. For example, @Id and @ID become
                // one entry that holds the first value. A new collection is built on every access.
                DacParameterCollection dacParameters = new DacParameterCollection();
                foreach (SmartObjectResult soResult in SOResultCollection)
                {
                    foreach (SmartObjectServiceResult soServiceResult in soResult.SmartObjectServiceResults)
                    {
                        if (soServiceResult.Parameters != null)
                            dacParameters.AddRange(soServiceResult.Parameters);
                    }
                }
                DacParameterCollection tempParameters = new DacParameterCollection();
                foreach (DacParameter dacParam in dacParameters)
                {
                    bool found = false;
                    foreach (DacParameter tempParam in tempParameters)
                    {
                        if (tempParam.ParameterName.Equals(dacParam.ParameterName, StringComparison.InvariantCultureIgnoreCase))
                            found = true;
                    }
                    if (!found)
                        tempParameters.AddWithValue(dacParam.ParameterName, dacParam.Value);
                }
                return tempParameters;
            }
        }

        /// <summary>
        /// Gets or sets the DataReader.
        /// </summary>
        public IDataReader Reader
        {
            get { return _dbReader; }
            set { _dbReader = value; }
        }

        /// <summary>
        /// Wait handle that will be set when new result data on internal background thread is ready.
        /// </summary>
        /// <value>The result ready.</value>
        public AutoResetEvent ResultReady
        {
            get { return _resultReady; }
        }

        /// <summary>
        /// Name of the multiple SmartObject Join
        /// </summary>
        public string ResultName
        {
            get { return _resultname; }
            set { _resultname = value; }
        }

        /// <summary>
        /// Columns to return from Query when it fails when return all columns with *
        /// </summary>
        public ExecuteColumnNames ReturnColumns
        {
            get { return _returnColumns; }
        }

        /// <summary>
        /// Exception that occured while trying to execute SmartObject.
        /// </summary>
        public Exception ReturnResultException { get; set; }

        /// <summary>
        /// Context of this smartObject.
        /// </summary>
        internal BrokerPackage SmartObject
        {
            get { return _smartObject; }
        }

        /// <summary>
        /// Guid that belongs to the SmartObject used to create the result.
        /// </summary>
        public Guid SmartObjectGuid
        {
            get { return _smartobjectguid; }
            set { _smartobjectguid = value; }
        }

        /// <summary>
        /// Name of the SmartObject used to create the result.
        /// </summary>
        public string SmartObjectName
        {
            get { return _smartobjectname; }
            set { _smartobjectname = value; }
        }

        /// <summary>
        /// Details of SmartObject Joins
        /// </summary>
        public SmartObjectJoin SoJoin
        {
            get { return _soJoin; }
            set { _soJoin = value; }
        }

        /// <summary>
        /// Collection of all the SmartObject Results.
        /// </summary>
        public SmartObjectResultCollection SOResultCollection
        {
            get { return _results; }
        }

        /// <summary>
        /// Did the data provider return a positive status of the SmartObject Execution?
        /// </summary>
        public bool Status
        {
            get { return _totalstatus; }
            set { _totalstatus = value; }
        }

        /// <summary>
        /// Gets or sets the logging scope setup during the execution of this result reader.
        /// </summary>
        public SmartObjectLoggingScope LoggerScope { get; internal set; }

        /// <summary>
        /// Gets or sets the batch logging scope used in the write of get list items to Advanced Logging
        /// </summary>
        public SmartObjectBatchLoggingScope BatchLoggerScope { get; internal set; }

        /// <summary>
        /// Execute SmartObject with the given parameters.
        /// </summary>
        public void Activate()
        {
            // Goes straight to Finished, which closes the reader, when the reader already holds a
            // data reader, has no rows or has a failed status. A second call to Activate after a
            // successful one therefore closes the reader.
            if (HasReturnRows && Status && _dbReader == null)
            {
                if (_broker.IsList)
                {
                    // Paging done by the service counts only when there is exactly one result.
                    bool serviceHandledPaging = _results.Count == 1 &&
                                                _results[0].ServiceHandledPaging;
                    bool isResultFilter = IsResultFilter;
                    bool isPaging = _pageNumber > 0 && _pageSize > 0;
                    // && binds tighter than ||, so this reads as "no filter and no paging, or
                    // service paging". Page 2 of size 10 with service paging still counts as all
                    // records, so no ROW_NUMBER window is added.
                    bool allRecordsRequested = !isResultFilter && !isPaging || serviceHandledPaging;
                    // GetQuery returns null when no result has rows or there is nothing to select.
                    // In that case no command runs and Count becomes 0.
                    string query = GetQuery(serviceHandledPaging, isResultFilter, isPaging, allRecordsRequested);
                    if (!string.IsNullOrEmpty(query))
                    {
                        using (var dbCommand = _dacSettings.CreateCommand(query, CommandType.Text))
                        {
                            // Parameters from the service results go in first, then those passed
                            // to the constructor, then the filter parameters captured while
                            // GetQuery wrote the WHERE clause.
                            dbCommand.Parameters.AddRange(Parameters);
                            if (_dacParameters != null)
                                dbCommand.Parameters.AddRange(_dacParameters);
                            if (_dacFilterParameters != null)
                                dbCommand.Parameters.AddRange(_dacFilterParameters);
                            _dbReader = dbCommand.ExecuteReader();
                            // Matches BuildSQLQuery's direct-execution layout, where the count
                            // part repeats the SQL and then selects @@ROWCOUNT. The first result
                            // set is skipped, the second holds the count, and the third is the
                            // data.
                            if (IsSQLQuery && allRecordsRequested && (_broker.OmitRecordsAffected == false || _broker.IncludeTotalRecordCount))
                            {
                                //records affected result
                                _dbReader.NextResult();
                                // Only one row is read. The same number feeds TotalRecordCount and
                                // Count, each only when its broker option asks for it.
                                if (_dbReader.Read())
                                {
                                    int index = _dbReader.GetOrdinal(TotalRecordsColumnName);
                                    if(!_dbReader.IsDBNull(index))
                                    {
                                        int totalRecords = _dbReader.GetInt32(index);
                                        if (_broker.IncludeTotalRecordCount)
                                            _totalRecordCount = totalRecords;
                                        if (!_broker.OmitRecordsAffected)
                                            _count = totalRecords;
                                    }
                                }

                                //actual results
                                _dbReader.NextResult();
                            }
                            else
                            {
                                //total records result
                                if (_broker.IncludeTotalRecordCount)
                                {
                                    // With service paging BuildSQLQuery writes no count query. The
                                    // total comes from the service result and the reader is not
                                    // advanced.
                                    if (serviceHandledPaging)
                                    {
                                        _totalRecordCount = _results[0].ServiceTotalRecords;
                                    }
                                    else
                                    {
                                        // Reads the COUNT(1) row that BuildSQLQuery placed first,
                                        // then moves past that result set.
                                        if (_dbReader.Read())
                                        {
                                            int index = _dbReader.GetOrdinal(TotalRecordsColumnName);
                                            if (!_dbReader.IsDBNull(index))
                                            {
                                                _totalRecordCount = _dbReader.GetInt32(index);
                                            }
                                        }
                                        _dbReader.NextResult();
                                    }
                                }

                                //records affected result
                                if (!_broker.OmitRecordsAffected)
                                {
                                    // Reads the @@ROWCOUNT row that follows the SELECT INTO. The
                                    // result set after it is the SELECT from the temp table, which
                                    // becomes the data the caller reads.
                                    if (_dbReader.Read())
                                    {
                                        int index = _dbReader.GetOrdinal(RecordsAffectedColumnName);
                                        if (!_dbReader.IsDBNull(index))
                                            _count = _dbReader.GetInt32(index);
                                    }
                                    _dbReader.NextResult();
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Non-list methods use the last result's own data reader. No SQL is composed
                    // here.
                    _dbReader = _results[_results.Count - 1].GetDataReader();
                    if (_dbReader != null)
                        _count = 1;
                }
            }
            else
            {
                this.Finished();
            }

            // Keeps Count from staying negative after activation, for example when counts were
            // omitted or no query ran.
            if (_count == -1)
                _count = 0;
        }

        #region IDisposable Members
        /// <summary>
        /// Dispose this object.
        /// </summary>
        public void Dispose()
        {
            // Runs the managed cleanup once, then stops the finalizer from running the cleanup
            // again.
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// Gets the key that belongs to the given unique value.
        /// </summary>
        public string GetKeyFromUniqueValue(StringDictionary dictionary, string value)
        {
            // Linear search that returns the first key whose value equals value under ordinal
            // string comparison, or null when nothing matches.
            foreach (string key in dictionary.Keys)
            {
                if (dictionary[key].Equals(value))
                    return key;
            }
            return null;
        }

        /// <summary>
        /// Dispose this object.
        /// </summary>
        /// <param name="disposing"><c>True</c> if disposing, <c>false</c> otherwise.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Exchange returns the old flag, so only the first call sees 0. Cleanup runs at most
            // once, and only when the call comes from Dispose.
            if (Interlocked.Exchange(ref _isDisposed, 1) == 0 && disposing)
            {
                if (_resultReady != null)
                    _resultReady.Dispose();

                // Close also runs from Finished. Its own atomic swaps keep the data reader and the
                // join from being closed twice.
                Close();
            }
        }

        /// <summary>
        /// Where select for QueryBuilder for Filtered Sp Based query.
        /// </summary>
        void AppendWhere(Dictionary<string, string> tableNames, params StringBuilder[] stringBuilders)
        {
            //Where Filter
            if (!string.IsNullOrEmpty(SmartObject.Method.Filter))
            {
                // Applies the method's filter XML to the final table. The same WHERE goes into
                // every builder passed in, so the count and the data use the same criteria.
                ServiceBrokerFilter filter = new ServiceBrokerFilter(SmartObject.Method.Filter);
                AppendLine(" WHERE ", stringBuilders);
                string queryFilter = filter.ToString();
                _dacFilterParameters = filter.Parameters;
                foreach (KeyValuePair<string, string> pair in tableNames)
                {
                    // Rewrites dotted names into bracketed table.column form. With key Orders and
                    // formatted name Orders_1, "[Orders.Total]" becomes "[Orders_1].[Total]".
                    string oldValue = string.Format("[{0}.", pair.Key);
                    string newValue = string.Format("[{0}].[", pair.Value);
                    queryFilter = queryFilter.Replace(oldValue, newValue);
                }
                AppendLine(queryFilter, stringBuilders);
            }
        }

        /// <summary>
        /// Close the SmartObjectResultReader.
        /// </summary>
        void Close()
        {
            // Atomic swap, so concurrent Finished and Dispose calls close the data reader only
            // once.
            var dbReader = Interlocked.Exchange(ref _dbReader, null);
            if (dbReader != null)
            {
                dbReader.Close();
                dbReader.Dispose();
            }

            var results = _results;
            if (results != null)
                results.Dispose();

            // Once the settings are dropped, no further command can be created from this reader.
            Interlocked.Exchange(ref _dacSettings, null);

            var soJoin = Interlocked.Exchange(ref _soJoin, null);
            if (soJoin != null)
                soJoin.Dispose();
        }

        /// <summary>
        /// Gets the first column name.
        /// </summary>
        string FirstColumnName()
        {
            // ReturnColumns take precedence when they hold entries, because the join select list
            // exposes only the generated aliases.
            if (_returnColumns.Count > 0)
                return _returnColumns[0];

            if (_soJoin == null)
            {
                // Without a join exactly one result is expected. Any other count throws.
                if (SOResultCollection.Count != 1)
                    throw new Exception("SOResult != 1 but has no SmartObjectJoin");

                return SOResultCollection[0].FirstColumnName();
            }
            if (_soJoin != null)
            {
                // Join case: searches results, then blocks, then service results, in collection
                // order. It returns the bracketed "[formatted.smartobject.mapping]" name of the
                // first mapping whose block property is among the return properties of a service
                // result that returns rows.
                foreach (SmartObjectResult soResult in SOResultCollection)
                {
                    foreach (ExecutionBlock eblock in soResult.SmartObject.ExecutionBlocks)
                    {
                        string executionBlockNo = eblock.ExecutionBlockNo;
                        string serviceObjectName = eblock.ServiceObjectName;

                        foreach (SmartObjectServiceResult serviceResult in soResult.SmartObjectServiceResults)
                        {
                            if (serviceResult.HasReturnRows)
                            {
                                string alias = string.Empty;
                                alias = string.Format("{0}.{1}.", soResult.FormatedResultName, soResult.SmartObjectName);
                                // A service result belongs to a block only when both its block
                                // number and its service object name match.
                                if (serviceResult.ExecutionBlockNo == executionBlockNo && serviceResult.ServiceObject.Name == serviceObjectName)
                                {
                                    foreach (ExecutionBlockProperty executionBlockMethod in eblock.Properties)
                                    {
                                        foreach (Mapping mapping in executionBlockMethod.Mappings)
                                        {
                                            if (serviceResult.ReturnProperties.IndexOf(executionBlockMethod.Name) != -1)
                                            {
                                                return string.Format("[{0}{1}]", alias, mapping.Name);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Reached when no result, block and service result line up with a returned property.
            throw new Exception("Could not get first column name");
        }

        /// <summary>
        /// Gets the name of the property.
        /// </summary>
        /// <returns></returns>
        string GetPropertyName()
        {
            // Each call gives the next name, such as propname1 then propname2, so names never
            // repeat within one reader.
            propCount++;
            return string.Format("propname{0}", propCount);
        }

        /// <summary>
        /// Gets the property XML namespaces.
        /// </summary>
        /// <returns></returns>
        string GetPropertyXmlNamespaces()
        {
            // Builds the body of a WITH XMLNAMESPACES clause from the schemas of every XmlProperty
            // across all service objects. Each line reads 'uri' as "prefix", with a leading comma
            // after the first.
            string prefix = string.Empty;
            StringBuilder result = new StringBuilder();
            List<string> list = new List<string>();
            foreach (SmartObjectResult soResult in _results)
            {
                foreach (SmartObjectServiceResult serviceResult in soResult.SmartObjectServiceResults)
                {
                    if (serviceResult.ServiceObject != null)
                    {
                        foreach (Property property in serviceResult.ServiceObject.Properties)
                        {
                            if (property is XmlProperty)
                            {
                                var xmlSchema = (property as XmlProperty).Schema;
                                if (xmlSchema != null)
                                {
                                    foreach (var xmlQualifiedName in xmlSchema.Namespaces.ToArray())
                                    {
                                        string name = xmlQualifiedName.Name;
                                        if (string.IsNullOrEmpty(name))
                                        {
                                            // An empty prefix is written as "ns", so a default
                                            // namespace can be referenced by that name.
                                            name = "ns";
                                        }
                                        // Duplicates are detected by prefix only. The first
                                        // namespace seen for a prefix is kept, and later ones with
                                        // the same prefix are dropped.
                                        if (!list.Contains(name))
                                        {
                                            result.AppendLine(string.Format("{0}'{1}' as \"{2}\"", prefix, xmlQualifiedName.Namespace, name));
                                            list.Add(name);
                                            prefix = ",";
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Empty when there are no XML properties, and GetQuery then leaves the clause out.
            return result.ToString();
        }

        /// <summary>
        /// Gets the return columns.
        /// </summary>
        string GetReturnColumns()
        {
            // The key is the qualified name and the value is the generated alias looked up in
            // ReturnColumns.
            Dictionary<string, string> temp = new Dictionary<string, string>();

            if (_soJoin == null)
            {
                if (SOResultCollection.Count != 1)
                    throw new Exception("SOResult != 1 but has no SmartObjectJoin");

                // Single SmartObject: the result builds its own column list.
                return SOResultCollection[0].GetReturnColumns();
            }

            // Join case: uses the same matching as ReturnServiceMapping but only for property
            // mappings, and writes the generated aliases. ReturnServiceMapping must already have
            // run on this reader.
            foreach (SmartObjectResult soResult in SOResultCollection)
            {
                foreach (ExecutionBlock eblock in soResult.SmartObject.ExecutionBlocks)
                {
                    string executionBlockNo = eblock.ExecutionBlockNo;
                    string serviceObjectName = eblock.ServiceObjectName;

                    foreach (SmartObjectServiceResult serviceResult in soResult.SmartObjectServiceResults)
                    {
                        if (serviceResult.HasReturnRows)
                        {
                            string alias = string.Empty;
                            alias = string.Format("{0}.{1}.", soResult.FormatedResultName, soResult.SmartObjectName);
                            if (serviceResult.ExecutionBlockNo == executionBlockNo && serviceResult.ServiceObject.Name == serviceObjectName)
                            {

                                foreach (ExecutionBlockProperty executionBlockMethodProperty in eblock.Properties)
                                {
                                    foreach (Mapping mapping in executionBlockMethodProperty.Mappings)
                                    {
                                        if (mapping.Type == MappingType.property)
                                        {
                                            int foundIndex = serviceResult.ReturnProperties.IndexOf(executionBlockMethodProperty.Name);
                                            string executePropName = string.Format("{0}{1}", alias, mapping.Name);
                                            // Can be null when ReturnServiceMapping generated no
                                            // alias for this name.
                                            string executeColumn = _returnColumns.GetExecutePropertyName(executePropName);
                                            if (foundIndex != -1)
                                            {
                                                // A later match for the same qualified name replaces
                                                // the earlier value instead of throwing on a
                                                // duplicate key.
                                                if (temp.ContainsKey(executePropName))
                                                    temp.Remove(executePropName);
                                                temp.Add(executePropName, executeColumn);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Writes the aliases one per line, each after the first prefixed by a comma. The
            // string is empty when nothing matched.
            StringBuilder sb = new StringBuilder();
            string prefix = string.Empty;
            foreach (KeyValuePair<string, string> pair in temp)
            {
                sb.AppendLine(string.Format("{0}{1}", prefix, pair.Value));
                prefix = ",";
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gets the SQL query, generating it if necessary.
        /// </summary>
        /// <param name="serviceHandledPaging">Whether the service handled paging.</param>
        /// <param name="isResultFilter">Whether [is result filter].</param>
        /// <param name="isPaging">Whether [is paging].</param>
        /// <param name="allRecordsRequested">Whether [all records requested].</param>
        /// <returns></returns>
        internal string GetQuery(bool serviceHandledPaging, bool isResultFilter, bool isPaging, bool allRecordsRequested)
        {
            // No rows means no query, and Activate treats null as nothing to run.
            if (!HasReturnRows)
                return null;

            // Maps each ResultName to its FormatedResultName. It is filled while select commands
            // are added and used later to rewrite filter names and to list the tables.
            Dictionary<string, string> tableNames = new Dictionary<string, string>();
            StringBuilder selectCommand = new StringBuilder();
            // Both builders get the same WITH prefix, so the count query and the data query are
            // each complete statements over the same common table expressions.
            StringBuilder totalRecordsCommand = new StringBuilder();

            // Holds the comma needed before each later CTE once one has been written.
            string prefix = string.Empty;
            AppendLine("WITH ", totalRecordsCommand, selectCommand);
            string xmlNamespaces = GetPropertyXmlNamespaces();
            if (!string.IsNullOrEmpty(xmlNamespaces))
            {
                Append(string.Format("XMLNAMESPACES (\r\n{0})", xmlNamespaces), totalRecordsCommand, selectCommand);
                prefix = ",";
            }

            List<string> tempTableList = new List<string>();
            // Each distinct temp table becomes one CTE of the form "name as (select)". When
            // service results share a TempTableName, only the first one's query is used.
            foreach (SmartObjectResult soResults in _results)
            {
                foreach (SmartObjectServiceResult soResult in soResults.SmartObjectServiceResults)
                {
                    if (!string.IsNullOrEmpty(soResult.SelectQuery))
                    {
                        var tempTableName = soResult.TempTableName;
                        if (!tempTableList.Contains(tempTableName))
                        {
                            tempTableList.Add(tempTableName);

                            //SQL code to create a temp table to hold the results of service execution
                            AppendLine(prefix, totalRecordsCommand, selectCommand);
                            AppendLine(string.Format("{0} as (", tempTableName), totalRecordsCommand, selectCommand);
                            AppendLine(soResult.SelectQuery, totalRecordsCommand, selectCommand);
                            AppendLine(")", totalRecordsCommand, selectCommand);
                            prefix = ",";
                        }
                    }
                }
            }

            // A case-insensitive set, so the same column written in different casing is used only
            // once.
            var orderPreservationColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (var i = 0; i < _results.Count; i++)
            {
                var soResult = _results[i];
                // Tells the result which mode it is in before its SelectCommand is read.
                soResult.IsSqlQuery = IsSQLQuery;
                var selectQuery = soResult.SelectCommand;
                // One select per ResultName. A repeated ResultName is skipped and the first
                // formatted name is kept.
                if (!string.IsNullOrEmpty(selectQuery) && !tableNames.ContainsKey(soResult.ResultName))
                {
                    tableNames.Add(soResult.ResultName, soResult.FormatedResultName);
                    AppendLine(prefix, totalRecordsCommand, selectCommand);
                    AppendLine(selectQuery, totalRecordsCommand, selectCommand);
                    prefix = ",";
                    if (!string.IsNullOrEmpty(soResult.OrderPreservationColumnName))
                        orderPreservationColumns.Add(soResult.OrderPreservationColumnName);
                }
            }

            // With several results the preservation columns are dropped unless the service paged.
            // Ordering then comes only from an explicit ORDER BY or from the first column.
            if (_results.Count > 1 && !serviceHandledPaging)
                orderPreservationColumns.Clear();

            string orderByColumns = null;
            string finalQuery = null;
            if (!IsSQLQuery)
            {
                // SmartObject path: the final CTE __TempTable01__ selects the mapped columns from
                // either the join SQL or a comma list of the per-result tables.
                AppendLine(string.Format(", {0} as \r\n(","[__TempTable01__]"), totalRecordsCommand, selectCommand);
                AppendLine(ReturnServiceMapping(), totalRecordsCommand, selectCommand);

                if (SoJoin != null)
                {
                    AppendLine(SoJoin.SQL, totalRecordsCommand, selectCommand);
                    if (!string.IsNullOrEmpty(SoJoin.FilterXML))
                    {
                        // Same rewrite as AppendWhere, but using the join's filter XML.
                        ServiceBrokerFilter filter = new ServiceBrokerFilter(SoJoin.FilterXML);
                        AppendLine(" WHERE ", totalRecordsCommand, selectCommand);
                        string queryFilter = filter.ToString();
                        _dacFilterParameters = filter.Parameters;
                        foreach (KeyValuePair<string, string> pair in tableNames)
                        {
                            string oldValue = string.Format("[{0}.", pair.Key);
                            string newValue = string.Format("[{0}].[", pair.Value);
                            queryFilter = queryFilter.Replace(oldValue, newValue);
                            // After the bracket rewrite, also turns each occurrence of the key
                            // followed by a dot into the bracketed formatted name.
                            queryFilter = Regex.Replace(queryFilter, $@"(?=[^\[]|^)(?<tablename>{pair.Key})\.", $"[{pair.Value}].");
                        }
                        AppendLine(queryFilter, totalRecordsCommand, selectCommand);
                    }
                    // Ordering is skipped when the service paged.
                    if (SoJoin.OrderBy.Count > 0 && !serviceHandledPaging)
                    {
                        StringBuilder orderBy = new StringBuilder();
                        prefix = string.Empty;
                        foreach (KeyValuePair<string, string> pair in SoJoin.OrderBy)
                        {
                            var key = pair.Key;
                            // For joins the keys are qualified names, and they are mapped here to
                            // the generated aliases. GetExecutePropertyName returns null for a
                            // name it does not hold.
                            if (_returnColumns.Count > 0)
                                key = _returnColumns.GetExecutePropertyName(key);
                            key = ServiceListsHelper.FormatProperty(key);
                            orderBy.AppendLine(string.Format("{0}{1} {2}", prefix, key, pair.Value));
                            prefix = ",";
                        }
                        orderByColumns = orderBy.ToString();
                    }
                }
                else
                {
                    prefix = string.Empty;
                    // Without a join the select reads from every per-result table, listed with
                    // commas.
                    foreach (KeyValuePair<string, string> pair in tableNames)
                    {
                        AppendLine(prefix, totalRecordsCommand, selectCommand);
                        AppendLine(string.Format("[{0}]", pair.Value), totalRecordsCommand, selectCommand);
                        prefix = ",";
                    }

                    // The method's own ORDER BY wins. The preservation columns are only a
                    // fallback.
                    if (SmartObject.Method.OrderBy.Count > 0 && !serviceHandledPaging)
                    {
                        StringBuilder orderBy = new StringBuilder();
                        prefix = string.Empty;
                        foreach (KeyValuePair<string, string> pair in SmartObject.Method.OrderBy)
                        {
                            var key = pair.Key;
                            if (_returnColumns.Count > 0)
                                key = _returnColumns.GetExecutePropertyName(key);
                            key = ServiceListsHelper.FormatProperty(key);
                            orderBy.AppendLine(string.Format("{0}{1} {2}", prefix, key, pair.Value));
                            prefix = ",";
                        }
                        orderByColumns = orderBy.ToString();
                    }
                    else if (orderPreservationColumns.Count != 0)
                    {
                        var sb = new StringBuilder();
                        string sep = null;
                        foreach (var orderPreservationColumn in orderPreservationColumns)
                        {
                            // Writes, for example, " col1 ASC, col2 ASC" for two preservation
                            // columns.
                            sb.Append(sep).Append(" ").Append(orderPreservationColumn).Append(" ASC");
                            sep = ",";
                        }
                        sb.AppendLine();
                        orderByColumns = sb.ToString();
                    }
                }

                // Called after ReturnServiceMapping, so the join aliases are already in
                // ReturnColumns.
                string returnColumns = GetReturnColumns();

                // Closes the __TempTable01__ CTE before the final select is added.
                AppendLine(")", totalRecordsCommand, selectCommand);

                BuildNonDirectExecutionQuery(selectCommand, totalRecordsCommand, "[__TempTable01__]", tableNames, orderPreservationColumns, orderByColumns, returnColumns, allRecordsRequested);

                finalQuery = BuildSQLQuery(selectCommand, totalRecordsCommand, returnColumns, orderByColumns, serviceHandledPaging, allRecordsRequested);
            }
            else
            {
                // Direct SQL path: there is no mapping CTE and no ORDER BY from the method, and
                // orderByColumns stays null.
                BuildDirectExecutionQuery(selectCommand, totalRecordsCommand, isResultFilter, isPaging, allRecordsRequested);
                // Passes the direct execution's return columns, which are used when selecting back
                // from the records-affected temp table.
                finalQuery = BuildSQLQuery(selectCommand, totalRecordsCommand, this.DirectExecutionParameters.ReturnColumns, orderByColumns, serviceHandledPaging, allRecordsRequested);
            }
            return finalQuery;
        }

        /// <summary>
        /// Builds an unfiltered query from the previously extracted temp table that contains all the records from the Service Object call(s).
        /// </summary>
        internal void BuildUnfilteredNonDirectExecutionQuery(StringBuilder selectCommand, StringBuilder totalRecordsCommand, string finalTable, Dictionary<string, string> tableNames, string returnColumns)
        {
            // Builds the ending for the all-records case. The select either returns the columns
            // directly or copies every row INTO the placeholder table for counting. The count
            // query, when requested, counts the same final table under the same WHERE. A null
            // builder ends the call with nothing written.
            if (selectCommand == null || totalRecordsCommand == null)
                return;

            if (_broker.OmitRecordsAffected)
            {
                AppendLine(string.Format("SELECT {0}", returnColumns), selectCommand);
            }
            else
            {
                AppendLine("SELECT *", selectCommand);
                AppendLine(string.Format("INTO {0}", RecordsAffectedTempTablePlaceholder), selectCommand);
            }
            if (_broker.IncludeTotalRecordCount)
            {
                // Only the count builder gets this SELECT. The FROM and WHERE below go to both
                // builders.
                AppendLine(string.Format("SELECT COUNT(1) AS [{0}]", TotalRecordsColumnName), totalRecordsCommand);
            }
            AppendLine(string.Format("FROM {0}", finalTable), selectCommand, totalRecordsCommand);
            AppendWhere(tableNames, selectCommand, totalRecordsCommand);
        }

        /// <summary>
        /// Builds a filtered query from the previously extracted temp table that contains all the records from the Service Object call(s).
        /// </summary>
        internal void BuildFilteredNonDirectExecutionQuery(StringBuilder selectCommand, StringBuilder totalRecordsCommand, string finalTable, Dictionary<string, string> tableNames, HashSet<string> orderPreservationColumns, string pageOrderBy, string returnColumns)
        {
            // Paged or range-limited ending: wraps the final table in __TempTable02__ with a
            // ROW_NUMBER over pageOrderBy, then selects a window of it.
            if (selectCommand == null || totalRecordsCommand == null)
                return;

            AppendLine(string.Format(", {0} as \r\n(","[__TempTable02__]"), selectCommand, totalRecordsCommand);
            AppendLine(string.Format("SELECT ROW_NUMBER() OVER(ORDER BY {0}) AS RowNum,", pageOrderBy), selectCommand, totalRecordsCommand);
            Append(string.Format("{0}", returnColumns), selectCommand, totalRecordsCommand);

            if (orderPreservationColumns != null)
            {
                // A comma is needed before the first preservation column only when return columns
                // were written first.
                string prefix = string.IsNullOrEmpty(returnColumns) ? null : ",";
                foreach (string orderPreservationColumn in orderPreservationColumns)
                {
                    Append(prefix, selectCommand, totalRecordsCommand);
                    Append(" ", selectCommand, totalRecordsCommand);
                    Append(orderPreservationColumn, selectCommand, totalRecordsCommand);
                    prefix = ",";
                }
            }

            AppendLine(string.Empty, selectCommand, totalRecordsCommand);
            AppendLine(string.Format("FROM {0}", finalTable), selectCommand, totalRecordsCommand);
            AppendWhere(tableNames, selectCommand, totalRecordsCommand);

            AppendLine(")", selectCommand, totalRecordsCommand);

            if (_broker.OmitRecordsAffected)
            {
                AppendLine(string.Format("SELECT {0}", returnColumns), selectCommand);
            }
            else
            {
                // Copies the window into the placeholder table, so BuildSQLQuery can read
                // @@ROWCOUNT and then select from that table.
                AppendLine(string.Format("SELECT *\n\rINTO {0}", RecordsAffectedTempTablePlaceholder), selectCommand);
            }
            if (_broker.IncludeTotalRecordCount)
            {
                // The RowNum window below goes only to the select builder, so this count covers
                // all of __TempTable02__ and gives the total before paging.
                AppendLine(string.Format("SELECT COUNT(1) AS [{0}]", TotalRecordsColumnName), totalRecordsCommand);
            }
            AppendLine(string.Format("FROM {0}", "[__TempTable02__]"), selectCommand, totalRecordsCommand);
            if (IsResultFilter)
            {
                // Range filter: start 20 with max 5 gives RowNum > 20 AND RowNum <= 25, which is
                // rows 21 to 25. With max 0 there is no upper bound.
                AppendLine(string.Format("WHERE RowNum > {0}", _startRecord), selectCommand);
                if (_maxRecords > 0)
                    AppendLine(string.Format("AND RowNum <= {0}", _startRecord + _maxRecords), selectCommand);
            }
            else
            {
                // Paging: page 3 of size 10 gives RowNum BETWEEN (3 - 1) * 10 + 1 AND 3 * 10,
                // which is rows 21 to 30. SQL does the arithmetic.
                AppendLine(string.Format("WHERE RowNum BETWEEN ({0} - 1) * {1} + 1 AND {0} * {1}", _pageNumber, _pageSize), selectCommand);
            }
        }

        /// <summary>
        /// Builds a query from the previously extracted temp table that contains all the records from the Service Object call(s).
        /// </summary>
        internal void BuildNonDirectExecutionQuery(StringBuilder selectCommand, StringBuilder totalRecordsCommand, string finalTable, Dictionary<string, string> tableNames, HashSet<string> orderPreservationColumns, string orderByProperty, string returnColumns, bool allRecordsRequested)
        {
            if (selectCommand == null || totalRecordsCommand == null)
                return;

            // All records are wanted, so no numbering or window is needed.
            if (allRecordsRequested)
            {
                BuildUnfilteredNonDirectExecutionQuery(selectCommand, totalRecordsCommand, finalTable, tableNames, returnColumns);
                return;
            }

            string pageOrderBy;
            // ROW_NUMBER needs an ORDER BY, so without an explicit order the formatted first
            // column is used.
            if (string.IsNullOrEmpty(orderByProperty))
                pageOrderBy = ServiceListsHelper.FormatProperty(FirstColumnName());
            else
            {
                pageOrderBy = orderByProperty;
            }
            BuildFilteredNonDirectExecutionQuery(selectCommand, totalRecordsCommand, finalTable, tableNames, orderPreservationColumns, pageOrderBy, returnColumns);
        }

        /// <summary>
        /// Builds a query from the given SQL to execute directly against the appropriate Service Object.
        /// </summary>
        internal void BuildDirectExecutionQuery(StringBuilder selectCommand, StringBuilder totalRecordsCommand, bool isResultFilter, bool isPaging, bool allRecordsRequested)
        {
            // Direct SQL: builds the same shapes as the SmartObject path, but around
            // DirectExecutionParameters.SqlQuery instead of a mapped table.
            if (selectCommand == null || totalRecordsCommand == null)
                return;

            if (allRecordsRequested)
            {
                // The SQL goes into both builders, and the count builder follows it with
                // @@ROWCOUNT. This is why Activate skips one result set, reads the count, then
                // skips again to the data.
                AppendLine(this.DirectExecutionParameters.SqlQuery, selectCommand, totalRecordsCommand);
                AppendLine(string.Format("SELECT @@ROWCOUNT AS [{0}]", TotalRecordsColumnName), totalRecordsCommand);
                return;
            }

            string orderBy = null;
            if (this.DirectExecutionParameters.OrderBy != null)
            {
                orderBy = this.DirectExecutionParameters.OrderBy;
            }

            // Fallback order: the return column list when it is not "*", otherwise the formatted
            // first column. A supplied OrderBy is used as is, and only the fallbacks add the ORDER
            // BY keyword.
            if (string.IsNullOrEmpty(orderBy))
            {
                if (this.DirectExecutionParameters.ReturnColumns != "*")
                    orderBy = "ORDER BY " + this.DirectExecutionParameters.ReturnColumns;
                else
                {
                    string firstColumn = ServiceListsHelper.FormatProperty(FirstColumnName());
                    orderBy = "ORDER BY " + firstColumn;
                }
            }

            // Numbers the rows of the wrapped query in __TempTable03__ under a [Row Number]
            // column.
            AppendLine(string.Format(", {0} as \r\n(","[__TempTable03__]"), selectCommand, totalRecordsCommand);
            AppendLine(string.Format("SELECT *, ROW_NUMBER() OVER({0}) AS [Row Number]", orderBy), selectCommand, totalRecordsCommand);
            AppendLine(string.Format("FROM ({0}) AS {1}", this.DirectExecutionParameters.SqlQuery, "[__TempTable04__]"), selectCommand, totalRecordsCommand);
            AppendLine(")", selectCommand, totalRecordsCommand);

            if (_broker.OmitRecordsAffected)
            {
                AppendLine(string.Format("SELECT {0}", this.DirectExecutionParameters.ReturnColumns), selectCommand);
            }
            else
            {
                AppendLine(string.Format("SELECT *\n\rINTO {0}", RecordsAffectedTempTablePlaceholder), selectCommand);
            }
            if (_broker.IncludeTotalRecordCount)
            {
                AppendLine(string.Format("SELECT COUNT(1) AS [{0}]", TotalRecordsColumnName), totalRecordsCommand);
            }
            AppendLine(string.Format("FROM {0}", "[__TempTable03__]"), selectCommand, totalRecordsCommand);
            // Same windows as the SmartObject path, but on [Row Number]. When neither filter nor
            // paging applies, no WHERE is written.
            if (isResultFilter)
            {
                AppendLine(string.Format("WHERE [Row Number] > {0}", _startRecord), selectCommand);
                if (_maxRecords > 0)
                    AppendLine(string.Format("AND [Row Number] <= {0}", _startRecord + _maxRecords), selectCommand);
            }
            else if (isPaging)
            {
                AppendLine(string.Format("WHERE [Row Number] BETWEEN ({0} - 1) * {1} + 1 AND {0} * {1}", _pageNumber, _pageSize), selectCommand);
            }
        }

        /// <summary>
        /// Builds the final query from the previously generated queries.
        /// </summary>
        internal string BuildSQLQuery(StringBuilder selectCommand, StringBuilder totalRecordsCommand, string returnColumns, string orderByProperty, bool serviceHandledPaging, bool allRecordsRequested)
        {
            // Combines the pieces. With an empty select builder there is nothing to run, and null
            // is returned.
            if (selectCommand == null || selectCommand.Length <= 0)
                return null;

            StringBuilder finalCommand = new StringBuilder();

            if (totalRecordsCommand != null && totalRecordsCommand.Length > 0)
            {
                // The count part is written when a total is wanted and the service did not page,
                // or for direct SQL with all records and records-affected on. In either case it
                // becomes the first result set.
                if ((_broker.IncludeTotalRecordCount && !serviceHandledPaging) ||
                    ((_broker.OmitRecordsAffected == false) && IsSQLQuery && allRecordsRequested))
                {
                    //total record count implies paging or result filtering
                    //records affected and sql query (direct execution) with all records requested also requires a records affected result
                    finalCommand.Append(totalRecordsCommand)
                                .Append(';')
                                .AppendLine()
                                .AppendLine();
                }
            }

            // In this case the select already gives the data directly, or for direct SQL the count
            // part carries @@ROWCOUNT, so it is added unchanged.
            if (_broker.OmitRecordsAffected || (IsSQLQuery && allRecordsRequested))
            {
                finalCommand.Append(selectCommand);
            }
            else
            {
                // Blank return columns fall back to selecting every column from the placeholder
                // table.
                if (string.IsNullOrWhiteSpace(returnColumns))
                    returnColumns = "*";

                // Ends the SELECT INTO, reports @@ROWCOUNT as __RecordsAffected__, then reads the
                // data back from the placeholder table. Activate reads the results in that order.
                finalCommand.Append(selectCommand)
                            .Append(';')
                            .AppendLine()
                            .AppendLine()
                            .AppendFormat("SELECT @@ROWCOUNT AS [{0}];", RecordsAffectedColumnName)
                            .AppendLine()
                            .AppendFormat("SELECT {0} FROM {1}", returnColumns, RecordsAffectedTempTablePlaceholder);
            }

            // The ORDER BY attaches to whichever SELECT ends the text: the direct select, or the
            // read back from the temp table.
            if (!string.IsNullOrWhiteSpace(orderByProperty))
                finalCommand.AppendLine()
                            .Append("ORDER BY " + orderByProperty);

            finalCommand.Append(';')
                        .AppendLine()
                        .AppendLine();

            // The broker gets the complete text before the placeholder is replaced, and every
            // occurrence is then replaced with the name it returns.
            string temptable = _broker.GetTempTableName(finalCommand.ToString());
            finalCommand.Replace(RecordsAffectedTempTablePlaceholder, temptable);
            return finalCommand.ToString();
        }


        /// <summary>
        /// Writes the same text into each builder in order and returns the array for chaining. A
        /// null value appends nothing.
        /// </summary>
        static StringBuilder[] Append(string value, params StringBuilder[] stringBuilders)
        {
            foreach (StringBuilder sb in stringBuilders)
            {
                sb.Append(value);
            }

            return stringBuilders;
        }

        /// <summary>
        /// Like Append, but ends each builder's line. With an empty or null value only a line break
        /// is added.
        /// </summary>
        static StringBuilder[] AppendLine(string value, params StringBuilder[] stringBuilders)
        {
            foreach (StringBuilder sb in stringBuilders)
            {
                sb.AppendLine(value);
            }

            return stringBuilders;
        }


        /// <summary>
        /// Gets the return service mapping.
        /// </summary>
        /// <returns></returns>
        string ReturnServiceMapping()
        {
            // Keys are bracketed qualified names and values are select-list expressions. Keying by
            // name keeps the first mapping for each property.
            Dictionary<string, string> temp = new Dictionary<string, string>();
            // Direct SQL has no mapping CTE, so nothing is selected here.
            if (IsSQLQuery)
            {
                return string.Empty;
            }
            // Only joins get explicit aliases. Otherwise the list below falls back to "*".
            if (_soJoin != null)
            {
                foreach (SmartObjectResult soResult in SOResultCollection)
                {
                    foreach (ExecutionBlock eblock in soResult.SmartObject.ExecutionBlocks)
                    {
                        string executionBlockNo = eblock.ExecutionBlockNo;
                        string serviceObjectName = eblock.ServiceObjectName;

                        foreach (SmartObjectServiceResult serviceResult in soResult.SmartObjectServiceResults)
                        {
                            if (serviceResult.HasReturnRows)
                            {
                                // Opening "[formatted].[" to which the mapping name and the
                                // closing bracket are appended.
                                string formattedResultName = string.Format("[{0}].[", soResult.FormatedResultName);
                                string alias = string.Empty;
                                alias = string.Format("{0}.{1}.", soResult.FormatedResultName, soResult.SmartObjectName);
                                if (serviceResult.ExecutionBlockNo == executionBlockNo && serviceResult.ServiceObject.Name == serviceObjectName)
                                {
                                    foreach (ExecutionBlockProperty executionBlockMethodProperty in eblock.Properties)
                                    {
                                        foreach (Mapping mapping in executionBlockMethodProperty.Mappings)
                                        {
                                            string propertyName = string.Format("[{0}{1}]", alias, mapping.Name);
                                            if (!temp.ContainsKey(propertyName))
                                            {
                                                int foundIndex = serviceResult.ReturnProperties.IndexOf(executionBlockMethodProperty.Name);
                                                if (foundIndex != -1)
                                                {
                                                    // The alias is drawn before the mapping type is
                                                    // checked, so a non-property mapping still uses up a
                                                    // number and is still recorded in ReturnColumns.
                                                    string returnColumn = GetPropertyName();
                                                    if (mapping.XPath != null && mapping.Type == MappingType.property)
                                                    {
                                                        string xpath = mapping.XPath;
                                                        // XML mappings return a fragment through query().
                                                        // Other XPath mappings take the first matching node
                                                        // as nvarchar(max) through value().
                                                        if (mapping.XmlMappingType == XmlMappingType.XML)
                                                        {
                                                            temp.Add(propertyName, string.Format("{0}{1}].query('{2}') as {3}", formattedResultName, mapping.Name, xpath, returnColumn));
                                                        }
                                                        else
                                                        {
                                                            temp.Add(propertyName, string.Format("{0}{1}].value('({2})[1]','nvarchar(max)') as {3}", formattedResultName, mapping.Name, xpath, returnColumn));
                                                        }
                                                    }
                                                    else if (mapping.Type == MappingType.property)
                                                    {
                                                        temp.Add(propertyName, string.Format("{0}{1}] as {2}", formattedResultName, mapping.Name, returnColumn));
                                                    }

                                                    // Records the alias and its qualified name, so
                                                    // GetReturnColumns, FirstColumnName and the ORDER BY
                                                    // translation can find the alias later.
                                                    _returnColumns.Add(returnColumn, string.Format("{0}{1}", alias, mapping.Name));
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            StringBuilder sb = new StringBuilder();
            string prefix = string.Empty;
            string returning;
            // With no mapped properties, every column of the source is selected.
            if (temp.Count == 0)
            {
                //this is dangerous but there are not some properties return to limit to.
                returning = "*";
            }
            else
            {
                foreach (KeyValuePair<string, string> pair in temp)
                {
                    sb.AppendLine(string.Format("{0}{1}", prefix, pair.Value));
                    prefix = ",";
                }
                returning = sb.ToString();
            }
            // Ends with "From " so GetQuery can append the join SQL or the table list directly
            // after it.
            return string.Format("Select {0} From ", returning);
        }

        /// <summary>
        /// Finalizes this instance.
        /// </summary>
        internal void Finished()
        {
            // Marks the reader done and releases its resources. It does not set the disposed flag,
            // so Dispose still runs its own cleanup later.
            _isFinished = true;
            Close();
        }
    }
}
